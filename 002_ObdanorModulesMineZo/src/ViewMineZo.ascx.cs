/*
 * A view control that shows recent CRM activity feeds for the entities chosen in EditMineZo. On
 * every load, and on each tick of CrmTimer inside the update panel, Display reads the module
 * settings and logs in to CRM. It then points the connection at the stored organization and
 * fetches feeds for the last NumberOfDays days. Those feeds are written into divCRM as an HTML
 * table. Only feeds whose entity id appears in EntityIds are shown. The first FeedsDisplay of them
 * go into a visible body, and the rest go into a second body marked for hiding.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using System.Collections.Generic;

using DotNetNuke;
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;

using Crm2011_DNN_Integration;

namespace Obdanor.Modules.MineZo
{
    public class ViewMineZo : PortalModuleBase, IActionable
    {
        protected UpdatePanel CrmUpdatePanel;
        protected HtmlGenericControl divCRM;
        protected Timer CrmTimer;

        /// <summary>
        /// For Storing Connection heading given to CRM instance Organization....
        /// </summary>
        private Connection objConnection = new Connection();

        /// <summary>
        /// for appending JQuery JavaScript file....
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            // A script tag for jquery.cookie.js from the module's own Scripts folder is added to
            // the page head on every request.
            HtmlGenericControl eachFile = new HtmlGenericControl("script");
            eachFile.Attributes["type"] = "text/javascript";
            eachFile.Attributes["src"] = this.TemplateSourceDirectory + "/Scripts/jquery.cookie.js";
            this.Page.Header.Controls.Add(eachFile);
        }

        /// <summary>
        /// for Initial Page Loading event....
        /// </summary>

        protected void Page_Load(object sender, EventArgs e)
        {
            // This runs on full and asynchronous postbacks too, so the markup is rebuilt on every
            // request.
            Display();
        }

        /// <summary>
        /// for binding the feeds of the selected CRM entities...
        /// </summary>
        public void Display()
        {
            try
            {
                // Nothing is rendered unless all four settings exist, so a module that has not
                // been set up shows an empty div.
                if (Settings["ServerUrl"] != null && Settings["Username"] != null && Settings["Password"] != null && Settings["EntityIds"] != null)
                {
                    int iterator = 0;
                    StringBuilder entityIds = new StringBuilder();
                    StringBuilder feeds = new StringBuilder();

                    //For Authentication...........................
                    string serverUrl = Settings["ServerUrl"].ToString();
                    // The Connection is a field created with each control instance, so every
                    // Display call logs in again instead of reusing a session.
                    string username = Settings["Username"].ToString();
                    string password = MineZoController.UnprotectPassword(Settings["Password"].ToString());
                    SortedDictionary<string, string> organization;  //For stornig organization ID....
                    // ConnectToCrm returns null on a failed login. In that case divCRM is left as
                    // it was and no error is shown.
                    organization = objConnection.ConnectToCrm(serverUrl, username, password);

                    if (organization != null)   //Checking for authentication...
                    {
                        // OrganizationId is read without a null check, so it has to have been
                        // saved by EditMineZo's organization step.
                        objConnection.InitializeOrganizationService(Settings["OrganizationId"].ToString());  //Initializing a particular CRM Organization from the selected CRM Organization ID...

                        entityIds.Append(Settings["EntityIds"].ToString());  //getting the entities id...
                        // Settings text that is not numeric makes Convert.ToInt32 throw, which the
                        // catch below reports. For example, NumberOfDays 7 asks for feeds from
                        // seven days before now up to now.
                        int numberOfDays = Convert.ToInt32(Settings["NumberOfDays"].ToString());    //getting number of days to fetch feeds from CRM ...
                        string numberFeeds = Settings["FeedsDisplay"].ToString();   //getting number of feeds to be displayed...
                        List<CRMFeed> feedsCRM = objConnection.GetCrmFeedsBetweenTime(DateTime.Now.AddDays(-numberOfDays), DateTime.Now);   //For getting all the CRM feeds for a particlular number of days...

                        feeds.Append("<div>");
                        feeds.Append("<table id = 'tblCRM' class='crmtable'>");
                        feeds.Append("<thead><tr><th colspan = '2'><div class = 'FeedHeader'><u>CRM Feeds Module</u></div></th></tr></thead>");
                        feeds.Append("<tbody id = 'first'>");
                        for (int i = 0; i < feedsCRM.Count; i++)    //Traversing through each CRM feeds for displaying on DNN feed Module..
                        {
                            CRMFeed eachFeed = feedsCRM[i];
                            // The match checks whether the feed's entity id occurs as text
                            // anywhere in the comma-joined EntityIds string.
                            if (entityIds.ToString().Contains(eachFeed.EntityId.ToString()))    //Checking for the entity Id...
                            {
                                // The iterator counts matching feeds only. With FeedsDisplay 5,
                                // the sixth match closes tbody 'first' and opens 'HiddenTbody',
                                // and all later matches go into that body. With fewer than six
                                // matches no hidden body is written, and with 0 the visible body
                                // stays empty.
                                if (iterator == Convert.ToInt32(numberFeeds))   //Checking for number of feeds to be displayed...
                                {
                                    feeds.Append("</tbody>");
                                    feeds.Append("<tbody id = 'HiddenTbody' class = 'section'>");   //Appeding in the feeds...
                                    if (eachFeed.Feed.Contains("deleted"))  //Checking for the feed is to be deleted...
                                    {
                                        feeds.Append("<tr>");
                                        feeds.Append("<td>");
                                        feeds.Append("<div>");
                                        // Name, Feed and Timestamp are HTML-encoded, so CRM text
                                        // is shown literally rather than parsed as markup.
                                        feeds.Append("<div class = 'FeedWidth' style = 'float:left;'>" + HttpUtility.HtmlEncode(eachFeed.Name) + " " + HttpUtility.HtmlEncode(eachFeed.Feed) + "</div>");
                                        feeds.Append("<div style='float: right;' class = 'FeedWidthRight'>" + HttpUtility.HtmlEncode(eachFeed.Timestamp) + "</div>");
                                        feeds.Append("</div>");
                                        feeds.Append("</td>");
                                        feeds.Append("</tr>");
                                    }
                                    else
                                    {
                                        feeds.Append("<tr>");
                                        feeds.Append("<td>");
                                        feeds.Append("<div>");
                                        feeds.Append("<div class = 'FeedWidth' style = 'float:left;'>" + HttpUtility.HtmlEncode(eachFeed.Name) + " " + HttpUtility.HtmlEncode(eachFeed.Feed) + "</div>");
                                        feeds.Append("<div style='float: right;' class = 'FeedWidthRight'>" + HttpUtility.HtmlEncode(eachFeed.Timestamp) + "</div>");
                                        feeds.Append("</div>");
                                        feeds.Append("</td>");
                                        feeds.Append("</tr>");
                                    }
                                }
                                else
                                {
                                    if (eachFeed.Feed.Contains("deleted"))  //Checking for the feed is to be deleted...
                                    {
                                        feeds.Append("<tr>");
                                        feeds.Append("<td>");
                                        feeds.Append("<div>");
                                        feeds.Append("<div  class = 'FeedWidth' style = 'float:left;'>" + HttpUtility.HtmlEncode(eachFeed.Name) + " " + HttpUtility.HtmlEncode(eachFeed.Feed) + "</div>");
                                        feeds.Append("<div style='float: right;' class = 'FeedWidthRight'>" + HttpUtility.HtmlEncode(eachFeed.Timestamp) + "</div>");
                                        feeds.Append("</div>");
                                        feeds.Append("</td>");
                                        feeds.Append("</tr>");
                                    }
                                    else
                                    {
                                        feeds.Append("<tr>");
                                        feeds.Append("<td>");
                                        feeds.Append("<div>");
                                        feeds.Append("<div class = 'FeedWidth' style = 'float:left;'>" + HttpUtility.HtmlEncode(eachFeed.Name) + " " + HttpUtility.HtmlEncode(eachFeed.Feed) + "</div>");
                                        feeds.Append("<div style='float: right;' class = 'FeedWidthRight'>" + HttpUtility.HtmlEncode(eachFeed.Timestamp) + "</div>");
                                        feeds.Append("</div>");
                                        feeds.Append("</td>");
                                        feeds.Append("</tr>");
                                    }
                                }
                                // This counter increases only for feeds that passed the entity
                                // check, so feeds from other entities never count toward
                                // FeedsDisplay.
                                iterator++;
                            }
                        }
                        // This closes whichever body is open, then adds a footer row with id
                        // 'clickme' and class 'flip' that holds the Hide/Unhide label.
                        feeds.Append("</tbody>");
                        feeds.Append("<tbody>");
                        feeds.Append("<tr id = 'clickme' style='height: 20px; ' class='flip'>");
                        feeds.Append("<th colspan='2'><div style = 'cursor: pointer;'>Hide/Unhide Feeds</div></th>");
                        feeds.Append("</tr>");
                        feeds.Append("</tbody>");
                        feeds.Append("</table>");
                        feeds.Append("</div>");
                        // The div's whole content is replaced on each call, so repeated refreshes
                        // never stack tables.
                        divCRM.InnerHtml = feeds.ToString();    //Appending all the CRM feeds to the DNN feed controller...
                    }
                }
            }
            catch (Exception exc)    //Module failed to load
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        /// <summary>
        /// for update panel....
        /// </summary>
        protected void CrmTimer_Tick(object sender, EventArgs e)
        {
            // Page_Load has already called Display during this asynchronous postback, so this call
            // rebuilds the same markup a second time within the tick.
            Display();
        }

        #region IActionable Members

        public ModuleActionCollection ModuleActions
        {
            get
            {
                ModuleActionCollection Actions = new ModuleActionCollection();
                // Adds one menu action, localized from "AddContent.Action", that links to
                // EditUrl(), the edit control. It is available to users with Edit access.
                Actions.Add(GetNextActionID(), Localization.GetString("AddContent.Action", LocalResourceFile), "AddContent.Action", "", "add.gif", EditUrl(), false, SecurityAccessLevel.Edit, true, false);

                return Actions;
            }
        }

        #endregion
    }
}
