/*
 * Pairs one edit field's settings with the web control that shows it, so callers can read and
 * write the field's value without knowing the control's type. The constructor reads every setting
 * from an EditField once, and from then on only AppName, UserName, IsRequired, UIControl and
 * BoxLabel can be changed from outside. Text chooses its branch by the control's runtime type. The
 * sharing dictionaries, AdditionalOutputFields and PostProcess pass straight through to a
 * GenieUserControl, and for any other control they return null or do nothing.
 */
using System;
using System.Web.Caching;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.Collections.Generic;

namespace Evdanix.Genie.Utilities
{
    public class EditFieldInterface
    {
        private string theAppName;
        private string theUserName;
        private string theSectionName;
        private string boxLabel;						// The box's label
        private string primaryName;						// If !HasDot, this is the field name,
                                                        //     otherwise, the base field tag
        private string secondaryName;					// Subfield tag, if HasDot
        private string userPrimaryName;					// If !HasDot, this is the field name,
                                                        //     otherwise, the base field tag
        private string userSecondaryName;				// Subfield tag, if HasDot
        private bool isRequired;
        private bool hasDot;
        private bool autoIncrement;
        private bool needPersists;
        private bool clearOnDuplicate;
        private bool processLast;

        /// <summary>
        /// The control that holds the value. It may be null: Text then reads as an empty string,
        /// writes are dropped, and every pass-through member returns null or does nothing.
        /// </summary>
        private Control uiControl;

        /// <summary>
        /// Each field is assigned once here from editField, so editField must not be null.
        /// Assigning new values to the EditField's properties later is not seen by this object, but
        /// control may be null.
        /// </summary>
        public EditFieldInterface(EditField editField, Control control)
        {
            theSectionName = editField.SectionName;
            theAppName = editField.AppName;
            theUserName = editField.UserName;
            isRequired = editField.Required;
            uiControl = control;
            boxLabel = editField.Display;

            hasDot = editField.HasDot;
            primaryName = editField.PrimaryName;
            secondaryName = editField.SecondaryName;
            userPrimaryName = editField.UserPrimaryName;
            userSecondaryName = editField.UserSecondaryName;
            autoIncrement = editField.AutoIncrement;
            needPersists = editField.Persists;
            clearOnDuplicate = editField.ClearOnDuplicate;
            processLast = editField.ProcessLast;
        }

        public string AppName
        {
            get { return theAppName; }
            set { theAppName = value; }
        }

        public string UserName
        {
            get { return theUserName; }
            set { theUserName = value; }
        }

        public string SectionName
        {
            get { return theSectionName; }
        }

        public bool HasDot
        {
            get { return hasDot; }
        }

        public bool AutoIncrement
        {
            get { return autoIncrement; }
        }

        public string PrimaryName
        {
            get { return primaryName; }
        }

        public string SecondaryName
        {
            get { return secondaryName; }
        }

        public string UserPrimaryName
        {
            get { return userPrimaryName; }
        }

        public string UserSecondaryName
        {
            get { return userSecondaryName; }
        }

        /// <summary>
        /// IsRequired is one of the few settings with a setter, so a caller can make a field
        /// required or optional after construction without building a new wrapper.
        /// </summary>
        public bool IsRequired
        {
            get { return isRequired; }
            set { isRequired = value; }
        }

        public Control UIControl
        {
            get { return uiControl; }
            set { uiControl = value; }
        }

        public string BoxLabel
        {
            get { return boxLabel; }
            set { boxLabel = value; }
        }

        public bool NeedPersists
        {
            get { return needPersists; }
        }

        public bool ClearOnDuplicate
        {
            get { return clearOnDuplicate; }
        }

        public bool ProcessLast
        {
            get { return processLast; }
        }

        /// <summary>
        /// Text Property. String data stored in UIControl
        /// </summary>
        public string Text
        {
            // Checks TextBox, Label, DropDownList and GenieUserControl in that order and returns
            // from the first type that matches; any other control type reads as an empty string.
            get
            {
                if (uiControl == null)
                    return "";

                // Manufacture the correct string based on field type
                if (uiControl is TextBox)
                    return ((TextBox)uiControl).Text;

                if (uiControl is Label)
                    return ((Label)uiControl).Text;

                // Returns the visible text of the selected item, not its Value. A list whose
                // option text differs from its value therefore yields the display text.
                if (uiControl is DropDownList)
                    return ((DropDownList)uiControl).SelectedItem.Text;

                // Get data from GenieUserControl
                if (uiControl is GenieUserControl.GenieUserControl)
                    return ((GenieUserControl.GenieUserControl)uiControl).Text;

                return "";
            }
            // Writes only to a TextBox, GenieUserControl or Label. A DropDownList or any other
            // control ignores the assignment, so reading Text back after setting it can return
            // something other than what was set.
            set
            {
                if (uiControl != null)
                {
                    if (uiControl is TextBox)
                        ((TextBox)uiControl).Text = value;

                    else if (uiControl is GenieUserControl.GenieUserControl)
                        ((GenieUserControl.GenieUserControl)uiControl).Text = value;

                    else if (uiControl is Label)
                        ((Label)uiControl).Text = value;
                }
            }
        }


        /// <summary>
        /// Names of the fields to share.
        /// </summary>
        /// <returns>
        /// Retrieve Fields To Share from the UIControl, if UIControl is a GenieUserControl
        /// </returns>
        public List<string> FieldsToShare
        {
            // Returns null rather than an empty list when the control is not a GenieUserControl,
            // so callers have to test for null before iterating.
            get
            {
                if (uiControl != null && uiControl is GenieUserControl.GenieUserControl)
                    return ((GenieUserControl.GenieUserControl)uiControl).FieldsToShare;

                return null;
            }
            // Assigning has no effect unless the control is a GenieUserControl. No exception
            // signals that the value was dropped.
            set
            { 
                if (uiControl != null && uiControl is GenieUserControl.GenieUserControl)
                    ((GenieUserControl.GenieUserControl)uiControl).FieldsToShare = value;
            }
        }

        /// <summary>
        /// Follows the same pattern as FieldsToShare: both get and set reach the user control's own
        /// property, so the dictionary returned is whatever instance that control holds.
        /// </summary>
        public Dictionary<string, string> SharedFields
        {
            get
            {
                if (uiControl != null && uiControl is GenieUserControl.GenieUserControl)
                    return ((GenieUserControl.GenieUserControl)uiControl).SharedFields;

                return null;
            }
            set
            {
                if (uiControl != null && uiControl is GenieUserControl.GenieUserControl)
                    ((GenieUserControl.GenieUserControl)uiControl).SharedFields = value;
            }
        }

        public Dictionary<string, string> XmlFieldsToShare
        {
            get
            {
                if (uiControl != null && uiControl is GenieUserControl.GenieUserControl)
                    return ((GenieUserControl.GenieUserControl)uiControl).XmlFieldsToShare;

                return null;
            }
            set
            {
                if (uiControl != null && uiControl is GenieUserControl.GenieUserControl)
                    ((GenieUserControl.GenieUserControl)uiControl).XmlFieldsToShare = value;
            }
        }

        /// <summary>
        /// Unlike SharedFields, the values here are XElement objects rather than strings.
        /// </summary>
        public Dictionary<string, System.Xml.Linq.XElement> SharedXmlFields
        {
            get
            {
                if (uiControl != null && uiControl is GenieUserControl.GenieUserControl)
                    return ((GenieUserControl.GenieUserControl)uiControl).SharedXmlFields;

                return null;
            }
            set
            {
                if (uiControl != null && uiControl is GenieUserControl.GenieUserControl)
                    ((GenieUserControl.GenieUserControl)uiControl).SharedXmlFields = value;
            }
        }

        /// <summary>
        /// Read-only. It returns null for any control that is not a GenieUserControl.
        /// </summary>
        public Dictionary<string, string> AdditionalOutputFields
        {
            get
            {
                if (uiControl != null && uiControl is GenieUserControl.GenieUserControl)
                    return ((GenieUserControl.GenieUserControl)uiControl).AdditionalOutputFields;

                return null;
            }
        }

        /// <summary>
        /// Lets a GenieUserControl run its own post-processing. For a TextBox, Label, DropDownList
        /// or null control the call does nothing.
        /// </summary>
        public void PostProcess()
        {
            if (uiControl != null && uiControl is GenieUserControl.GenieUserControl)
                ((GenieUserControl.GenieUserControl)uiControl).PostProcess();
        }
        

        #region IsType Methods

        /// <summary>
        /// This method determines whether or not the underlying Control is a textBox
        /// </summary>
        public bool IsTextBox
        {
            // The is test is false for null, so both IsTextBox and IsUserControl return false when
            // no control is attached.
            get { return (this.UIControl is TextBox); }
        }

        /// <summary>
        /// This method determines whether or not the underlying Control is a GenieUC
        /// </summary>
        public bool IsUserControl
        {
            get { return (this.UIControl is GenieUserControl.GenieUserControl); }
        }
        #endregion
    }
}
