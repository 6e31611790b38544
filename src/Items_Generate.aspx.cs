using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Evdanix.Genie.Components;
using Evdanix.Genie.Utilities;

namespace Evdanix.Genie
{
    public class Items_Generate : Page
    {
        #region Declarations

        private ItemTextbase itemTextbase;
        private CatalogTextbase catalogTextbase;
        protected EditScreenControl EditScreenControl1;
        protected HtmlInputHidden LocationList;
        private string catID = "";
        private string heading = GenieFieldMaps.Instance.Heading(ItemTextbase.TextbaseName);

        #endregion

        #region Auto-generated code

        [System.Diagnostics.DebuggerStepThrough]
        private void InitializeComponent()
        {
            Load += Page_Load;
        }

        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        #endregion
        /// <summary>
        /// Item Generate (Modular)
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void Page_Load(object sender, EventArgs e) 
        {
            if (!Keys.CanEdit(ItemTextbase.TextbaseName))
            {
                Response.Redirect("access_denied.aspx");
            }
            // Get the catalog id. If it is missing go to the catalog search page.
            if (Request.Params["CatalogID"] != null && Request.Params["CatalogID"] != "")
            {
                catID = Request.Params["CatalogID"];
            }
            if (catID == "")
            {
                if (Request.Params["Opener"] == "SerialEdit")
                {
                    Response.Redirect("serials_search.aspx");
                }
                else
                {
                    Response.Redirect("catalog_search.aspx");
                }
            }
            // If coming from serial edit, get the catID from the serid
            if (Request.Params["Opener"] == "SerialEdit")
            {
                SerialTextbase serialTextbase = new SerialTextbase();
                catID = serialTextbase.GetSerCatID(catID);
            }
            itemTextbase = new ItemTextbase();

            // Initialize the fields from the configuration file
            try
            {
                EditScreenControl1.SetScreenData("Items",
                            "items_generate", "",
                            Keys.CanDelete(ItemTextbase.TextbaseName), true);
            }
            catch (Exception ex)
            {
                Utils.LogErrors(ex);
                EditScreenControl1.Visible = false;
                Response.Write(Utils.FormatErrorDisplay(ex.Message));
                return;
            }
            if (!IsPostBack)
            {
                // Set the JavaScript function to call when the 'Close' button is clicked
                Button btnClose = EditScreenControl1.GetButton("close");
                if (btnClose != null)
                {
                    if (Request.Params["Opener"] == "CatalogEdit")
                    {
                        // The window was opened from the Catalog Edit page so the
                        // close button needs to copy any new locations to the calling form
                        string script = "var location=window.opener.document.getElementById('EditScreenControl1_txtCatLocation');";
                        script += "if (location != null){";
                        script += "  var value=document.getElementById('LocationList').value;";
                        script += "  if (value != '') {";
                        script += "    location.value=value}};";
                        script += "self.close();";
                        btnClose.Attributes.Add("onclick", script);
                    }
                    else
                    {
                        btnClose.Attributes.Add("onclick", "self.close();");
                    }

                }
                // Get the number of issues per volume from the serial and place in the 'issuespervolume' field.
                catalogTextbase = new CatalogTextbase();
                TextBox issvol = EditScreenControl1.GetSpecialBox("issuespervolume");
                if (issvol != null)
                {
                    issvol.Text = catalogTextbase.FindFieldValue(catID, 
                                    "CatSerIssuesPerVol", 
                                    CatalogTextbase.UserCatSerIssuesPerVol);
                }
                // Pre-fill the fields with the last entered data.
                EditScreenControl1.AssignPersistentDataToUI();
            }
            // Turn off the breadcrumbs display
            EditScreenControl1.ShowBreadCrumbSection(false);
            // Hook up to the events of the EditScreenControl
            // so we know which button was clicked
            EditScreenControl1.OnCreateItems += CreateItems_Command;
            EditScreenControl1.OnReset += Reset_Command;
            EditScreenControl1.OnHideSectionButtonClick += HideSection_Click;
            EditScreenControl1.OnShowSectionButtonClick += ShowSection_Click;
            // Set the focus to the number of items box
            TextBox ctlFocus = EditScreenControl1.GetSpecialBox("numberofitems");
            if (ctlFocus != null)
            {
                SetFocus(ctlFocus);
            }
            DataBind();
        }

        /// <summary>
        /// Create the items (Modular)
        /// </summary>
        /// <param name="sender">The caller of the event</param>
        /// <param name="e">The event arguments</param>
        private void CreateItems_Command(Object sender, CommandEventArgs e)
        {
            int numberOfItems = 0;
            bool volumeIssue = false;
            bool volume = false;
            int volStart = 0;
            int issStart = 0;
            int issPerVol = 0;
            string location = "";

            // Check the number of Items for a valid number
            TextBox numberItems = EditScreenControl1.GetSpecialBox("numberofitems");
            if (numberItems != null && numberItems.Text != "")
            {
                numberOfItems = Utils.GetNumber(numberItems.Text);
            }
            // GetNumber may return 0 for text that is not a number, so blank, zero and unreadable
            // input are all rejected together here.
            if (numberOfItems == 0)
            {
                string tmpText = EditScreenControl1.GetSpecialBoxLabel("numberofitems");

                if (tmpText == "")
                {
                    tmpText = "Number of Items";
                }
                string errorMsg = ResUtil.GetString(
                                            "ErrorText_NumberGtZero", tmpText);
                EditScreenControl1.UpdateMessage(errorMsg, EditScreenControl.MessageType.error);
                if (numberItems != null)
                {
                    // Set the focus to the number of items box
                    SetFocus(numberItems);
                }
                return;
            }
            // Check the volume and/or issue values
            TextBox volumeStart = EditScreenControl1.GetSpecialBox("startvolume");
            TextBox issueStart = EditScreenControl1.GetSpecialBox("startissue");
            TextBox issuesPerVol = EditScreenControl1.GetSpecialBox("issuespervolume");
            if (volumeStart != null && volumeStart.Text != "")
            {
                volStart = Utils.GetNumber(volumeStart.Text);
                if (issueStart != null)
                {
                    issStart = Utils.GetNumber(issueStart.Text);
                }
                if (issuesPerVol != null)
                {
                    issPerVol = Utils.GetNumber(issuesPerVol.Text);
                }
                // Only two combinations are accepted once a start volume is given: all three
                // values above zero, or a volume with both issue values at zero. Anything else,
                // such as an issue with no issues-per-volume, is rejected before any record is
                // built.
                if (volStart > 0 && issStart > 0 && issPerVol > 0)
                {
                    // Both volume, issue and Issues Per Volume were entered
                    volumeIssue = true;
                }
                else if (volStart > 0 && issStart == 0 && issPerVol == 0)
                {
                    // Only volume was entered
                    volume = true;
                }
                else
                {
                    // The combination of values is not valid
                    EditScreenControl1.UpdateMessage(ResUtil.GetString(
                        "ErrorText_ItemVolInfoInvalid"),
                                                     EditScreenControl.MessageType.error);
                    return;
                }
            }
            // The document is cleared first so that records left from an earlier postback are not
            // added a second time.
            itemTextbase.ClearDocument();
            for (int i = 0; i < numberOfItems; i++)
            {
                itemTextbase.CreateRecord();
                // Add the catalog id field
                itemTextbase.PutEntriesX(ItemTextbase.UserItemCatID, catID);
                // Check if the volume and issue options are being used
                if (volumeIssue)
                {
                    // Plug the current volume and issue numbers into the fields
                    itemTextbase.PutEntriesX(ItemTextbase.UserItemVolume, volStart.ToString());
                    itemTextbase.PutEntriesX(ItemTextbase.UserItemIssue, issStart.ToString());
                    // Increment the issue number and check if the number of issues per
                    // volume has been reached. 
                    issStart++;
                    // The issue rolls over after the last issue of a volume. With volume 3, issue
                    // 11 and 12 issues per volume, four items get 3/11, 3/12, 4/1 and 4/2, and the
                    // form is left at volume 4, issue 3.
                    if (issStart > issPerVol)
                    {
                        // Increment the volume number and reset the issue back to 1
                        volStart++;
                        issStart = 1;
                    }
                }
                else if (volume)
                {
                    // Plug the current volume number into the database and increment if for next time
                    itemTextbase.PutEntriesX(ItemTextbase.UserItemVolume, volStart.ToString());
                    volStart++;
                }
                // Loop through the control collection and add any custom fields with values that
                // that have been selected for the items
                System.Collections.Hashtable fieldCollection = EditScreenControl1.FieldCollection;
                // Hashtable order is not defined, so the order in which fields are written into a
                // record must not matter.
                foreach (Object key in fieldCollection.Keys)
                {
                    EditFieldInterface field = (EditFieldInterface) fieldCollection[key];
                    // ItemID is skipped so that each generated record does not copy the same id.
                    if (field.AppName != "ItemID" && field.Text.Trim() != "")
                    {
                        itemTextbase.PutEntriesX(field.AppName, field.Text);
                        if (field.AppName == "ItemLocation")
                        {
                            // Only the last non-blank location seen is kept; it is saved back to
                            // the catalogue entry after the add.
                            location = field.Text.Trim();
                        }
                        // If the field value needs to be incremented, do that here.
                        if (field.AutoIncrement)
                        {
                            // The box is updated in place, so the next record in the loop gets the
                            // next value, and after the loop the form shows the value the
                            // following batch would use.
                            field.Text = NextValue(field.Text);
                        }
                        else if (field.NeedPersists && field.IsTextBox)
                        {
                            // Make sure we keep the latest values from the persistent fields
                            Utils.SetPersistsCookie(field.AppName, field.Text);
                        }
                    }
                }
            }
            // Put the next volume and issue back into the fields
            if (volumeIssue)
            {
                // The next volume and issue are written back so that a second batch carries on
                // from where this one stopped.
                volumeStart.Text = volStart.ToString();
                issueStart.Text = issStart.ToString();
            }
            else if (volume)
            {
                volumeStart.Text = volStart.ToString();
            }
            // Ready to create the records. Make sure we get any error messages so we can let the user know.
            string errors = "";
            int count = 0;

            try
            {
                // The add is attempted even if errors occur, and the count of records added is
                // reported either way, so the user sees a partial success next to the error text.
                count = itemTextbase.Add();
                errors = itemTextbase.GetErrors(ResUtil.GetString("ErrorText_ItemsAdd"), true);
            }
            catch (Exception ex)
            {
                Utils.LogErrors(ex);
                if (errors == "")
                {
                    errors = ResUtil.GetString("ErrorText_ItemsAdd") + " " + ex.Message;
                }
                else
                {
                    errors = errors + "<br/>" + ex.Message;
                }
            }
            string msg = ResUtil.GetString("StatusText_ItemsAdded", count.ToString());
            if (errors == "")
            {
                EditScreenControl1.UpdateMessage(msg, EditScreenControl.MessageType.success);
            }
            else
            {
                EditScreenControl1.UpdateMessage(msg + "<br/>" + errors, EditScreenControl.MessageType.error);
            }
            // Check if we need to save any new locations
            if (count > 0 && location != "")
            {
                catalogTextbase = new CatalogTextbase();
                System.Collections.Hashtable locList = new System.Collections.Hashtable();
                string newList = "";
                locList.Add(location.ToLower(), location);
                string errMsg = catalogTextbase.AddLocations(catID, locList, ref newList);
                if (errMsg != "")
                {
                    EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_CatLocationUpdate") +
                        "<br/>" + errMsg, EditScreenControl.MessageType.error);
                }
                else
                {
                    // Put the list of new locations in a hidden field for the opener to find
                    LocationList.Value = newList;
                }
            }
        }

        /// <summary>
        /// Get the next value for incremental fields (Modular)
        /// </summary>
        /// <param name="incrText">The current value</param>
        /// <returns>The next value</returns>
        private static string NextValue(string incrText)
        {
            if (incrText.Trim() == "")
            {
                return "";
            }
            // Check if the value that was passed in is a converible to a number. If so,
            // just increment the number and return it.
            int valueNum;

            try
            {
                valueNum = Utils.GetNumber(incrText);
                // Zero and negative numbers fall through to the later checks, so "0" becomes "0 1"
                // and not "1".
                if (valueNum > 0)
                {
                    valueNum++;
                    return valueNum.ToString();
                }
            }
            catch (Exception ex)
            {
                Utils.LogErrors(ex);
            }
            // See if the last token in the field is a number, if so increment the number 
            // then put the field back together with the incremented number.
            int lastSpace;

            try
            {
                lastSpace = incrText.LastIndexOf(" ");
                // A leading space (position 0) is not treated as a word break, so the value falls
                // through to the " 1" suffix.
                if (lastSpace > 0)
                {
                    valueNum = Utils.GetNumber(incrText.Substring(lastSpace + 1));
                    if (valueNum > 0)
                    {
                        valueNum++;
                        return incrText.Substring(0, lastSpace) + " " + valueNum;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.LogErrors(ex);
            }
            // None of the incremental field formats were found, just add " 1" to the
            // end of hte field and return it as the '1'st incremental value.
            return incrText + " 1";
        }

        /// <summary>
        /// Show the requested section body (Modular)
        /// </summary>
        /// <param name="sender">The caller of the event</param>
        /// <param name="e">The event arguments</param>
        private void ShowSection_Click(Object sender, CommandEventArgs e)
        {
            // Get the ID of the link-button that was clicked. This is the suffix
            // of the section to be shown.
            LinkButton but = (LinkButton) sender;
            // Button ids follow the pattern "show_" plus the section suffix. Renaming a button
            // breaks the link to its section.
            string id = but.ID;
            id = id.Replace("show_", "");
            EditScreenControl1.ShowSectionBody(id, true);
            // Swap the 'Show' and 'Hide' link-buttons
            EditScreenControl1.ShowLinkButton("show_" + id, false);
            EditScreenControl1.ShowLinkButton("hide_" + id, true);
        }

        /// <summary>
        /// Hide the requested section body (Modular)
        /// </summary>
        /// <param name="sender">The caller of the event</param>
        /// <param name="e">The event arguments</param>
        private void HideSection_Click(Object sender, CommandEventArgs e)
        {
            // Get the ID of the link-button that was clicked. This is the suffix
            // of the section to be hidden.
            LinkButton but = (LinkButton) sender;
            string id = but.ID;
            id = id.Replace("hide_", "");
            EditScreenControl1.ShowSectionBody(id, false);
            // Swap the 'Show' and 'Hide' link-buttons
            EditScreenControl1.ShowLinkButton("show_" + id, true);
            EditScreenControl1.ShowLinkButton("hide_" + id, false);
        }

        /// <summary>
        /// Reset the input fields (Modular)
        /// </summary>
        /// <param name="sender">The caller of the event</param>
        /// <param name="e">The event arguments</param>
        private void Reset_Command(Object sender, CommandEventArgs e)
        {
            // Just reload the page
            Response.Redirect("items_generate.aspx?CatalogID=" + catID, true);
        }

        protected string PageTitle
        {
            get
            {
                return ResUtil.GetString("PageTitle_ItemsGenerate", heading);
            }
        }
    }
}
