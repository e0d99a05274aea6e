/*
 * Business layer over DataProvider.Instance(). It maps readers to MineZoInfo objects with CBO for
 * get, add, update and delete. It also lets DotNetNuke search-index the items and export or import
 * them as XML. Its static helpers protect and unprotect the CRM password that EditMineZo and
 * ViewMineZo keep in module settings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.Security;
using System.Xml;

using DotNetNuke;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Search;

namespace Obdanor.Modules.MineZo
{
    public class MineZoController : ISearchable, IPortable
    {
        public List<MineZoInfo> GetMineZos(int ModuleId)
        {
            // CBO.FillCollection builds one MineZoInfo per reader row, matching column names to
            // property names.
            return CBO.FillCollection<MineZoInfo>(DataProvider.Instance().GetMineZos(ModuleId));
        }
        public MineZoInfo GetMineZo(int ModuleId, int ItemId)
        {
            return (MineZoInfo)CBO.FillObject(DataProvider.Instance().GetMineZo(ModuleId, ItemId), typeof(MineZoInfo));
        }
        public void AddMineZo(MineZoInfo objMineZo)
        {
            // Content that is empty or only whitespace is skipped without any error. A null
            // Content throws NullReferenceException at Trim.
            if (objMineZo.Content.Trim() != "")
            {
                DataProvider.Instance().AddMineZo(objMineZo.ModuleId, objMineZo.Content, objMineZo.CreatedByUser); 
            }
        }
        public void UpdateMineZo(MineZoInfo objMineZo)
        {
            if (objMineZo.Content.Trim() != "")
            {
                // CreatedByUser is the value passed to the provider as the user id for the update.
                DataProvider.Instance().UpdateMineZo(objMineZo.ModuleId, objMineZo.ItemId, objMineZo.Content, objMineZo.CreatedByUser);
            }
        }
        public void DeleteMineZo(int ModuleId, int ItemId)
        {
            DataProvider.Instance().DeleteMineZo(ModuleId, ItemId);
        }

        /// <summary>
        /// The CRM password as the module settings keep it: encrypted and signed with the site's machine key.
        /// </summary>
        public static string ProtectPassword(string password)
        {
            // The "CrmPassword" purpose string must match the one used in UnprotectPassword.
            // Base64 turns the protected bytes into text that a module setting can hold.
            return Convert.ToBase64String(MachineKey.Protect(Encoding.UTF8.GetBytes(password), "CrmPassword"));
        }
        public static string UnprotectPassword(string protectedPassword)
        {
            // MachineKey.Unprotect throws CryptographicException if the data was protected under
            // another machine key or purpose, or has been altered.
            return Encoding.UTF8.GetString(MachineKey.Unprotect(Convert.FromBase64String(protectedPassword), "CrmPassword"));
        }

        #region ISearchable Members

        public SearchItemInfoCollection GetSearchItems(ModuleInfo ModInfo)
        {
            SearchItemInfoCollection SearchItemCollection = new SearchItemInfoCollection();

            List<MineZoInfo> MineZos = GetMineZos(ModInfo.ModuleID);

            foreach (MineZoInfo MineZo in MineZos)
            {
                // Each item becomes one search entry under the module title. The entry's last
                // argument carries "ItemId=" plus the id, for example "ItemId=7".
                SearchItemInfo SearchItem = new SearchItemInfo(ModInfo.ModuleTitle, MineZo.Content, MineZo.CreatedByUser, MineZo.CreatedDate, ModInfo.ModuleID, MineZo.ItemId.ToString(), MineZo.Content, "ItemId=" + MineZo.ItemId.ToString());
                SearchItemCollection.Add(SearchItem);
            }

            return SearchItemCollection;
        }

        #endregion

        #region IPortable Members

        public string ExportModule(int ModuleID)
        {
            string strXML = "";

            List<MineZoInfo> colMineZos = GetMineZos(ModuleID);
            // A module with no items exports an empty string, not an empty MineZos element.
            if (colMineZos.Count != 0)
            {
                strXML += "<MineZos>";

                foreach (MineZoInfo objMineZo in colMineZos)
                {
                    strXML += "<MineZo>";
                    // Only Content is exported, XML-encoded, so item ids, users and dates do not
                    // travel with it.
                    strXML += "<content>" + XmlUtils.XMLEncode(objMineZo.Content) + "</content>";
                    strXML += "</MineZo>";
                }
                strXML += "</MineZos>";
            }

            return strXML;
        }

        public void ImportModule(int ModuleID, string Content, string Version, int UserId)
        {
            // Each MineZo node becomes a new item owned by the importing user. Because each goes
            // through AddMineZo, nodes with blank content are dropped.
            XmlNode xmlMineZos = Globals.GetContent(Content, "MineZos");
            foreach (XmlNode xmlMineZo in xmlMineZos.SelectNodes("MineZo"))
            {
                MineZoInfo objMineZo = new MineZoInfo();
                objMineZo.ModuleId = ModuleID;
                objMineZo.Content = xmlMineZo.SelectSingleNode("content").InnerText;
                objMineZo.CreatedByUser = UserId;
                AddMineZo(objMineZo);
            }
        }

        #endregion
    }
}
