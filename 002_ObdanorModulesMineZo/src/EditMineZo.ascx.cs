/*
 * An edit control that walks an administrator through CRM setup in four fieldsets: credentials,
 * organization, entities, then display counts. Each handler sets Visible on fsAuthentication,
 * fsOrganization, fsEntity and fsDisplay so that one step shows at a time. Each step saves its
 * choices as module settings: ServerUrl, Username, the protected Password, OrganizationId,
 * EntityIds, Entities, NumberOfDays and FeedsDisplay. ViewMineZo reads these same settings. The
 * Connection lives in session, keyed by module id, so the login and organization chosen in one
 * postback carry into the next. Entities can only be listed after a successful Authenticate has
 * filled the organization list.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Text;
using System.Collections.Generic;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke;
using DotNetNuke.Security;
using DotNetNuke.Security.Roles;
using DotNetNuke.Entities.Users;
using DotNetNuke.UI.UserControls;
using DotNetNuke.Entities.Portals;
using Crm2011_DNN_Integration;

namespace Obdanor.Modules.MineZo
{
    public class EditMineZo : PortalModuleBase
    {
        protected Panel pnlLinks;
        protected LinkButton lbAuthentication;
        protected LinkButton lbOrganization;
        protected LinkButton lbDisplay;
        protected HtmlGenericControl fsAuthentication;
        protected LabelControl lblServerurl;
        protected TextBox tbServerurl;
        protected RequiredFieldValidator rfvServerUrl;
        protected LabelControl lblUsername;
        protected TextBox tbUsername;
        protected RequiredFieldValidator rfvUsername;
        protected LabelControl lblPassword;
        protected TextBox tbPassword;
        protected RequiredFieldValidator rfvPassword;
        protected Button btnAuthenticate;
        protected Label lblError;
        protected HtmlGenericControl fsOrganization;
        protected Label lblMsg;
        protected LabelControl lblOrg;
        protected DropDownList ddlOrganization;
        protected LinkButton lbList;
        protected HtmlGenericControl fsEntity;
        protected GridView gvEntityList;
        protected Button btnSaveEntity;
        protected HtmlGenericControl fsDisplay;
        protected LabelControl lblDays;
        protected TextBox tbDays;
        protected RequiredFieldValidator rfvDays;
        protected RegularExpressionValidator RegularExpressionValidator1;
        protected RangeValidator RangeValidator1;
        protected LabelControl lblNumberFeeds;
        protected TextBox tbNumberFeeds;
        protected RequiredFieldValidator rfvNumberFeeds;
        protected RegularExpressionValidator RegularExpressionValidator2;
        protected RangeValidator RangeValidator2;
        protected Button btnDisplay;

        /// <summary>
        /// For Storing Connection heading given to CRM instance Organization, one for each user's session and module....
        /// </summary>
        private Connection objConnection
        {
            // Creates the Connection on first use and keeps it under "CrmConnection" plus the
            // module id. Two instances of the module in one session therefore hold separate
            // connections, for example CrmConnection12 and CrmConnection15.
            get
            {
                if (Session["CrmConnection" + ModuleId] == null)
                {
                    Session["CrmConnection" + ModuleId] = new Connection();
                }
                return (Connection)Session["CrmConnection" + ModuleId];
            }
        }

        ModuleController objModuleController = new ModuleController();
        /// <summary>
        /// Captured when the control is constructed and used only as the target page for the
        /// ScriptManager alert scripts.
        /// </summary>
        Page page = HttpContext.Current.Handler as Page;
        int ItemId = Null.NullInteger;

        /// <summary>
        /// Authendicating User Credential...
        /// </summary>
        private void Authenticate(string serverUrl, string username, string password)
        {

            // Spaces are stripped from the URL and user name before connecting, so " user " logs
            // in as "user". The settings saved below keep the raw strings as typed.
            SortedDictionary<string, string> objOrganization = objConnection.ConnectToCrm(serverUrl.Replace(" ", ""), username.Replace(" ", ""), password);

            // A null dictionary from ConnectToCrm is treated as a failed login. Nothing is saved
            // in that case, so stored credentials from an earlier setup stay as they were.
            if (objOrganization == null)
            {
                lblError.Text = "Authentication Failed";
                fsAuthentication.Visible = true;
                fsEntity.Visible = false;
                fsDisplay.Visible = false;
                lblOrg.Visible = false;
                ddlOrganization.Visible = false;
                lbList.Visible = false;
            }
            else
            {
                lblError.Text = "";
                lblMsg.Text = "Authentication Successful";
                // Each KeyValuePair from the sorted dictionary becomes one option: the key is the
                // shown text and the value is what SelectedValue later returns.
                ddlOrganization.DataSource = objOrganization;
                ddlOrganization.DataValueField = "value";
                ddlOrganization.DataTextField = "key";
                ddlOrganization.DataBind();
                // Settings are written only after a successful login. The password is stored
                // through ProtectPassword, and every reader must pass it through
                // UnprotectPassword.
                objModuleController.UpdateModuleSetting(ModuleId, "ServerUrl", serverUrl);
                objModuleController.UpdateModuleSetting(ModuleId, "Username", username);
                objModuleController.UpdateModuleSetting(ModuleId, "Password", MineZoController.ProtectPassword(password));
                fsAuthentication.Visible = false;
                fsOrganization.Visible = true;
                fsEntity.Visible = false;
                fsDisplay.Visible = false;
                lblOrg.Visible = true;
                ddlOrganization.Visible = true;
                lbList.Visible = true;
            }
        }

        /// <summary>
        /// for initial page load....
        /// </summary>

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    // Only the first GET of the page is handled here. A setup counts as finished
                    // only when EntityIds exists as well, so a setup that stopped before choosing
                    // entities starts again at the credentials step.
                    if (Settings["ServerUrl"] != null && Settings["Username"] != null && Settings["Password"] != null && Settings["EntityIds"] != null)
                    {
                        // Logs in again with the stored credentials to refill the organization
                        // list. The visibility that Authenticate sets is then overridden below so
                        // that only the link panel shows.
                        Authenticate(Settings["ServerUrl"].ToString(), Settings["Username"].ToString(), MineZoController.UnprotectPassword(Settings["Password"].ToString()));
                        pnlLinks.Visible = true;
                        fsAuthentication.Visible = false;
                        fsOrganization.Visible = false;
                        fsEntity.Visible = false;
                        fsDisplay.Visible = false;
                    }
                    else
                    {
                        pnlLinks.Visible = false;
                        fsAuthentication.Visible = true;
                        fsOrganization.Visible = false;
                        fsEntity.Visible = false;
                        fsDisplay.Visible = false;
                    }
                }
            }
            catch (Exception exc) //Module failed to load
            {
                // Failures here, including a stored password that cannot be unprotected, are
                // passed to DotNetNuke's module load exception handling.
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }


        /// <summary>
        /// for button cleck event...
        /// </summary>

        protected void btnAuthenticate_Click(object sender, EventArgs e)
        {
            try
            {
                // The text boxes are passed unchanged; Authenticate does the space stripping
                // itself.
                Authenticate(tbServerurl.Text, tbUsername.Text, tbPassword.Text);
            }
            catch (Exception exc) //Module failed to load
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }

        }

        /// <summary>
        /// for Getting CRM entities for selected CRM organization...
        /// </summary>

        protected void lbList_Click(object sender, EventArgs e)
        {
            try
            {
                string organization = ddlOrganization.SelectedValue;   //For storing CRM organization ...............................
                // The session connection is pointed at the chosen organization before its entities
                // are requested. The same value is saved below as OrganizationId, which ViewMineZo
                // passes to InitializeOrganizationService.
                objConnection.InitializeOrganizationService(ddlOrganization.SelectedValue);  //For Initializing CRM organization using organization name.
                SortedDictionary<string, Guid> entitiesList = objConnection.GetEntities(organization);  //For getting CRM entities on a CRM organization.
                // The grid binds the name-to-Guid pairs. Its row template must provide cbEntity,
                // lblEntity and lblEntityId, because btnSaveEntity_Click reads those controls
                // back.
                gvEntityList.DataSource = entitiesList;
                gvEntityList.DataBind();
                objModuleController.UpdateModuleSetting(ModuleId, "OrganizationId", ddlOrganization.SelectedValue);
                fsOrganization.Visible = false;
                fsEntity.Visible = true;
                fsDisplay.Visible = false;
                fsAuthentication.Visible = false;
            }
            catch (Exception exc) //Module failed to load
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        /// <summary>
        /// for Button Click Event...
        /// </summary>

        protected void btnSaveEntity_Click(object sender, EventArgs e)
        {
            try
            {
                int entitycount = 0;
                StringBuilder entityIds = new StringBuilder();
                StringBuilder entityNames = new StringBuilder();
                // This dictionary is keyed by entity name. Two checked rows with the same name
                // make Add throw ArgumentException, which goes to the catch below.
                Dictionary<string, Guid> dictForDatabase = new Dictionary<string, Guid>();

                // Walks every grid row and keeps only the checked ones. Ids and names are built as
                // matching comma-joined lists in row order, for example ids "g1,g2" with names
                // "account,contact".
                for (int i = 0; i < gvEntityList.Rows.Count; i++)
                {
                    if (((CheckBox)gvEntityList.Rows[i].FindControl("cbEntity")).Checked == true)
                    {
                        entitycount++;
                        // The first checked row is appended without a separator and every later
                        // row is prefixed with a comma, so the list never starts with a comma.
                        if (entityIds.ToString() == string.Empty)
                        {
                            entityIds.Append(((Label)gvEntityList.Rows[i].FindControl("lblEntityId")).Text);
                            entityNames.Append(((Label)gvEntityList.Rows[i].FindControl("lblEntity")).Text);
                        }
                        else
                        {
                            entityIds.Append(",");
                            entityIds.Append(((Label)gvEntityList.Rows[i].FindControl("lblEntityId")).Text);
                            entityNames.Append(",");
                            entityNames.Append(((Label)gvEntityList.Rows[i].FindControl("lblEntity")).Text);
                        }
                        //For Inserting CRM entities in CRM...
                        dictForDatabase.Add(((Label)gvEntityList.Rows[i].FindControl("lblEntity")).Text, new Guid(((Label)gvEntityList.Rows[i].FindControl("lblEntityId")).Text));
                        // The lblEntityId text is parsed with new Guid, which throws
                        // FormatException if the text is not a GUID. Both settings are rewritten
                        // after each checked row, so they hold the full lists once the loop ends.
                        objModuleController.UpdateModuleSetting(ModuleId, "EntityIds", entityIds.ToString());
                        objModuleController.UpdateModuleSetting(ModuleId, "Entities", entityNames.ToString());
                    }
                }
                // This call is made even when nothing is checked, in which case it receives an
                // empty dictionary.
                objConnection.InsertIntoCRM(dictForDatabase);
                // When no row is checked, the EntityIds and Entities settings are left untouched,
                // an alert is shown, and the fieldsets keep their current visibility.
                if (entitycount != 0)
                {
                    fsOrganization.Visible = false;
                    fsEntity.Visible = false;
                    fsDisplay.Visible = true;
                    fsAuthentication.Visible = false;
                }
                else
                {
                    ScriptManager.RegisterStartupScript(page, page.GetType(), "err_msg", "alert(' Please Select CRM Entities...!!!');", true);
                }
            }
            catch (Exception exc) //Module failed to load
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        /// <summary>
        /// for button click event ...........
        /// </summary>
        protected void btnDisplay_Click(object sender, EventArgs e)
        {
            // Moving on to the display step needs both entity settings to exist in the module's
            // Settings.
            if (Settings["EntityIds"] != null && Settings["Entities"] != null)
            {
                // The text is stored as typed. ViewMineZo later converts it with Convert.ToInt32
                // and relies on it being numeric.
                objModuleController.UpdateModuleSetting(ModuleId, "NumberOfDays", tbDays.Text);    //For updating number of day...
                objModuleController.UpdateModuleSetting(ModuleId, "FeedsDisplay", tbNumberFeeds.Text);    //Updating for number of feeds to be displayed....
                // Passing true ends the current response after the redirect to the module's page.
                Response.Redirect(Globals.NavigateURL(), true); //For redirecting into the main page...
            }
            else
            {
                ScriptManager.RegisterStartupScript(page, page.GetType(), "err_msg", "alert(' CRM entities are not selected..');", true);
                // Logs in again with the stored credentials, which brings back the organization
                // step with a filled list.
                Authenticate(Settings["ServerUrl"].ToString(), Settings["Username"].ToString(), MineZoController.UnprotectPassword(Settings["Password"].ToString()));
            }
        }

        /// <summary>
        /// for link button click event...
        /// </summary>
        protected void lbAuthentication_Click(object sender, EventArgs e)
        {
            // Clears any earlier "Authentication Failed" text so that the credentials step opens
            // clean.
            fsAuthentication.Visible = true;
            lblError.Text = "";
            fsDisplay.Visible = false;
            fsEntity.Visible = false;
            fsOrganization.Visible = false;
        }


        /// <summary>
        /// for link button click event...
        /// </summary>

        protected void lbOrganization_Click(object sender, EventArgs e)
        {
            fsAuthentication.Visible = false;
            fsDisplay.Visible = false;
            fsEntity.Visible = false;
            fsOrganization.Visible = true;
            //Authenticate
            if (Settings["ServerUrl"] != null && Settings["Username"] != null && Settings["Password"] != null && Settings["EntityIds"] != null)
            {
                // Repopulates the organization list from the stored credentials. Authenticate then
                // sets the fieldsets itself: organization on success, credentials on failure.
                Authenticate(Settings["ServerUrl"].ToString(), Settings["Username"].ToString(), MineZoController.UnprotectPassword(Settings["Password"].ToString()));
            }
        }


        /// <summary>
        /// for link button click event....
        /// </summary>

        protected void lbDisplay_Click(object sender, EventArgs e)
        {
            fsAuthentication.Visible = false;
            // Only switches the visible step. The saved values are not loaded into tbDays or
            // tbNumberFeeds.
            fsDisplay.Visible = true;
            fsEntity.Visible = false;
            fsOrganization.Visible = false;
        }
    }
}
