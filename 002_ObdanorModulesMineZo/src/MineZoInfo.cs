/*
 * A serializable record for one stored item. It carries the module, item id, content and creator
 * details. The controller fills it from data readers through CBO and uses it for CRUD, search
 * indexing and export.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using DotNetNuke;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Content;
using DotNetNuke.Common.Utilities;

namespace Obdanor.Modules.MineZo
{
    [Serializable()]
    public class MineZoInfo
    {
        #region Private Members

        private int _ModuleId;
        private int _ItemId;
        private string _Content;
        private int _CreatedByUser;
        private DateTime _CreatedDate;
        private string _CreatedByUserName;

        #endregion
        #region Constructors
        /// <summary>
        /// A public parameterless constructor lets CBO create instances before setting properties
        /// from reader columns with matching names.
        /// </summary>
        public MineZoInfo()
        {
        }

        #endregion
        #region Public Properties

        public int ModuleId
        {
            get { return _ModuleId; }
            set { _ModuleId = value; }
        }

        public int ItemId
        {
            get { return _ItemId; }
            set { _ItemId = value; }
        }

        public string Content
        {
            get { return _Content; }
            set { _Content = value; }
        }

        public int CreatedByUser
        {
            get { return _CreatedByUser; }
            set { _CreatedByUser = value; }
        }

        public DateTime CreatedDate
        {
            get { return _CreatedDate; }
            set { _CreatedDate = value; }
        }

        /// <summary>
        /// The user name is carried only if the reader supplies a column of that name; nothing in
        /// the controller sets it.
        /// </summary>
        public string CreatedByUserName
        {
            get { return _CreatedByUserName; }
            set { _CreatedByUserName = value; }
        }

        #endregion       
    }
}
