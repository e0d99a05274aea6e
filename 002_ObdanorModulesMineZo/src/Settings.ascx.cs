/*
 * A module settings control that edits one "template" value. The value is stored per tab module,
 * that is per placement of the module on a page, unlike the module-wide settings written by
 * EditMineZo.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml.XPath;

using DotNetNuke;
using DotNetNuke.Security;
using DotNetNuke.Common;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Entities.Portals;
using DotNetNuke.UI.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.UI.UserControls;

namespace Obdanor.Modules.MineZo
{
    public class Settings : ModuleSettingsBase
    {
        protected LabelControl lblTemplate;
        protected TextBox txtTemplate;

        public override void LoadSettings()
        {
            try
            {
                if (!IsPostBack)
                {
                    // Loading only on the first request keeps text typed into the box from being
                    // overwritten on postback.
                    if ((string)TabModuleSettings["template"] != "")
                    {
                        txtTemplate.Text = (string)TabModuleSettings["template"];
                    }
                }
            }
            catch (Exception exc) //Module failed to load
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }
        public override void UpdateSettings()
        {
            try
            {
                ModuleController objModules = new ModuleController();
                // Saves whatever is in the box, including an empty string, under the tab module
                // id.
                objModules.UpdateTabModuleSetting(this.TabModuleId, "template", txtTemplate.Text);
            }
            catch (Exception exc) //Module failed to load
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }
    }
}
