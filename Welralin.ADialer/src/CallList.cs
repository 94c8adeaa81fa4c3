/*
 * Shows one kind of call history (answered, unanswered or redial) as a sortable three-column list
 * in a small tool window, with toolbar buttons to dial, add or show a contact, and delete an
 * entry. The constructor fills the list from the owning ADialer through GetCallsForCallList. Each
 * ListViewItem carries its CallListItem in Tag. The owner can later push changes through InitList,
 * AddToList, RemoveFromList and SortList. Dial, contact, delete and close actions go back to
 * ADialer along with m_type, so the owner knows which list they came from.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;

namespace Welralin.ADialer
{
    public class CallList : System.Windows.Forms.Form
    {
        /// <summary>
        /// call list item
        /// </summary>
        [Serializable] public class CallListItem
        {
            public string strName;
            public string strNumber;
            public DateTime dtTime;
            /// <summary>
            /// Null means the entry has no linked contact, which switches the contact button to its
            /// add form and makes ContactClick create a contact instead of showing one.
            /// </summary>
            public string strContactID;
        }

        /// <summary>
        /// Orders list rows by one column, either as text or as a date, and in either direction.
        /// </summary>
        private class ListCallsComparer : IComparer
        {
            private int col;
            private bool ascending;

            public ListCallsComparer(int colIndex, bool ascending)
            {
                this.col = colIndex;
                this.ascending = ascending;
            }

            #region IComparer Members

            /// <summary>
            /// Columns 0 and 1 compare as culture-aware strings; any other column is parsed back to
            /// a DateTime. That parse relies on the text having come from dtTime.ToString() under
            /// the same culture, and it throws if the text is not a valid date.
            /// </summary>
            public int Compare(object x, object y)
            {
                int returnVal = 0;

                if (this.col == 0 || this.col == 1) // name or number
                {
                    returnVal = String.Compare(((ListViewItem)x).SubItems[col].Text, ((ListViewItem)y).SubItems[col].Text);
                }
                else // datetime
                {
                    DateTime d1 = DateTime.Parse(((ListViewItem)x).SubItems[col].Text);
                    DateTime d2 = DateTime.Parse(((ListViewItem)y).SubItems[col].Text);

                    returnVal = DateTime.Compare(d1, d2);
                }

                // Negating the result reverses the order, so a row that sorts first ascending
                // sorts last descending.
                if (ascending == false) // descending
                    return -returnVal;

                return returnVal; 
            }

            #endregion
        }

        public enum CallListType
        {
            answeredCalls,
            unansweredCalls,
            redial
        }

        private System.Windows.Forms.ToolBar toolBar;
        private System.Windows.Forms.ToolBarButton toolBarBtnDelete;
        private System.Windows.Forms.ToolBarButton toolBarBtnDial;
        private System.Windows.Forms.ToolBarButton toolBarBtnContact;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.ListView listCalls;
        private System.Windows.Forms.ColumnHeader colHdrName;
        private System.Windows.Forms.ColumnHeader colHdrNumber;
        private System.Windows.Forms.ColumnHeader colHdrDateTime;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panelBottom;

        /// <summary>
        /// Owning dialer; it supplies the entries and carries out every toolbar action.
        /// </summary>
        ADialer             m_appl = null;
        CallListType        m_type;
        /// <summary>
        /// Localized captions and tooltips for both states of the contact button, loaded once so
        /// selection changes can swap them cheaply.
        /// </summary>
        string              m_strContactAdd;
        string              m_strContactShow;
        string              m_strContactTTAdd;
        string              m_strContactTTShow;

        /// <summary>
        /// Current sort column and direction; they persist between header clicks so that clicking
        /// the same column again can toggle the direction.
        /// </summary>
        int     sortColIndex;
        bool    ascending;


        public CallList(ADialer appl, CallListType type)
        {
            this.m_appl = appl;
            this.m_type = type;

            this.InitializeComponent();

            // init controls
            InitControls();
        }

        protected override void Dispose( bool disposing )
        {
            // Rows are cleared before the designer components are released.
            if( disposing && components != null )
            {
                listCalls.Clear();
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        void InitControls()
        {
            // initializes the contol and the controls

            // set initial position
            System.Drawing.Rectangle screen = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            // Places the window at the bottom of the primary working area, 200 pixels in from the
            // right edge; for example, with a right edge of 1920 and a width of 380, x becomes
            // 1920 - 380 - 200 = 1340.
            this.SetBounds(screen.Right - this.Size.Width - 200, screen.Bottom - this.Height, this.Size.Width, this.Size.Height);

            // get resource strings
            m_strContactAdd = ADialer.m_resMan.GetString("ResCallListBtnContactAdd");
            m_strContactShow = ADialer.m_resMan.GetString("ResCallListBtnContactShow");
            m_strContactTTAdd = ADialer.m_resMan.GetString("ResCallListToolTipBtnAdd");
            m_strContactTTShow = ADialer.m_resMan.GetString("ResCallListToolTipBtnShow");

            // set text in toolbar
            this.toolBarBtnDial.Text = ADialer.m_resMan.GetString("ResCallListBtnDial");
            this.toolBarBtnDial.ToolTipText = ADialer.m_resMan.GetString("ResCallListToolTipBtnDial");
            this.toolBarBtnContact.Text = m_strContactShow;
            this.toolBarBtnContact.ToolTipText = m_strContactTTShow;
            this.toolBarBtnDelete.Text = ADialer.m_resMan.GetString("ResCallListBtnDelete");
            this.toolBarBtnDelete.ToolTipText = ADialer.m_resMan.GetString("ResCallListToolTipBtnDelete");

            // set title
            this.colHdrName.Text = ADialer.m_resMan.GetString("ResCallListColHdrName");
            this.colHdrNumber.Text = ADialer.m_resMan.GetString("ResCallListColHdrNumber");
            this.colHdrDateTime.Text = ADialer.m_resMan.GetString("ResCallListColHdrDateTime");

            ArrayList list = null;

            // The list type picks both the window title and which set of calls to request; an
            // unknown type leaves the title empty and list null, so no rows are loaded.
            switch (m_type)
            {
                case CallListType.answeredCalls:
                    this.Text = ADialer.m_resMan.GetString("ResCallListTitleAnswered");
                    list = m_appl.GetCallsForCallList(CallListType.answeredCalls);
                     break;

                case CallListType.unansweredCalls:
                    this.Text = ADialer.m_resMan.GetString("ResCallListTitleUnanswered");
                    list = m_appl.GetCallsForCallList(CallListType.unansweredCalls);
                    break;

                case CallListType.redial:
                    this.Text = ADialer.m_resMan.GetString("ResCallListTitleRedial");
                    list = m_appl.GetCallsForCallList(CallListType.redial);
                    break;

                default:
                    this.Text = "";
                    break;
            }

            if (list != null)
            {
                InitList(list);
            }

            // With nothing selected yet, this call disables all three buttons before the window is
            // shown.
            listCalls_Click(this, new System.EventArgs());

            // Starts sorted by date/time, newest first; the comparer set in SortList does the
            // ordering.
            listCalls.Sorting = SortOrder.None;
            this.sortColIndex = 2; // sort by date/time
            this.ascending = false; // descending
            SortList();
        }

        /// <summary>
        /// Replaces every row with the given entries, in list order and unsorted until SortList
        /// runs; every element must be a CallListItem, or the cast in the foreach throws.
        /// </summary>
        public void InitList(ArrayList list)
        {
            this.listCalls.Items.Clear();
            ListViewItem item;

            foreach (CallListItem callListItem in list)
            {
                string[] text = {callListItem.strName, 
                                 callListItem.strNumber,
                                 callListItem.dtTime.ToString()};
                item = new ListViewItem(text);
                item.Tag = callListItem;
                this.listCalls.Items.Add(item);
            }
        }

        /// <summary>
        /// Appends one row built the same way as in InitList; it does not call SortList.
        /// </summary>
        public void AddToList(CallListItem item)
        {
            ListViewItem listViewItem;

            string[] text = {item.strName,
                             item.strNumber,
                             item.dtTime.ToString()};
            listViewItem = new ListViewItem(text);
            listViewItem.Tag = item;
            this.listCalls.Items.Add(listViewItem);
        }

        /// <summary>
        /// Deletes every row whose name and number both match exactly, not just the first. Walking
        /// backwards keeps the indexes of rows not yet visited valid as rows are removed. Rows with
        /// an empty number never match.
        /// </summary>
        public void RemoveFromList(string name, string number)
        {
            for (int i = this.listCalls.Items.Count - 1; 
                i >= 0; 
                i--)
            {
                ListViewItem listViewItem = this.listCalls.Items[i];
                if ((listViewItem.SubItems[1].Text.Length > 0) &&
                    (listViewItem.SubItems[0].Text == name) &&
                    (listViewItem.SubItems[1].Text == number))
                {
                    this.listCalls.Items.Remove(listViewItem);
                }
            }
        }

        /// <summary>
        /// A new comparer is created each time because the column and direction are fixed when the
        /// comparer is built.
        /// </summary>
        public void SortList()
        {
            this.listCalls.ListViewItemSorter = new ListCallsComparer(sortColIndex, ascending); 
            this.listCalls.Sort();

        }


        #region Button handling
        /// <summary>
        /// Recomputes the button states from the current selection. Dial needs a selected row with
        /// a non-empty number, while contact and delete only need a selection.
        /// </summary>
        private void listCalls_Click(object sender, System.EventArgs e)
        {
            // enable/disable buttons
            toolBarBtnDial.Enabled = (listCalls.SelectedItems.Count > 0) &&
                listCalls.SelectedItems[0].SubItems[1].Text.Length > 0;

            toolBarBtnContact.Enabled = (listCalls.SelectedItems.Count > 0);

            toolBarBtnDelete.Enabled = (listCalls.SelectedItems.Count > 0);
            
            // set contact button text
            if (listCalls.SelectedItems.Count > 0)
            {
                // Shows the add form of the contact button when the entry has no contact ID, and
                // the show form otherwise.
                bool bAdd = ((CallListItem)listCalls.SelectedItems[0].Tag).strContactID == null;

                toolBarBtnContact.Text = (bAdd)  ? m_strContactAdd : m_strContactShow;
                toolBarBtnContact.ToolTipText = (bAdd) ? m_strContactTTAdd : m_strContactTTShow;
            }
        }

        private void listCalls_DoubleClick(object sender, System.EventArgs e)
        {
            DialClick();
        }

        /// <summary>
        /// Selection changes from the keyboard also refresh the buttons, because they share the
        /// click logic.
        /// </summary>
        private void listCalls_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            listCalls_Click(sender, e);
        }


        /// <summary>
        /// Opens the linked contact if there is one; otherwise asks the dialer to create one from
        /// the row's name and number.
        /// </summary>
        private void ContactClick()
        {
            if (listCalls.SelectedItems.Count > 0)
            {
                string name = listCalls.SelectedItems[0].SubItems[0].Text;
                string number = listCalls.SelectedItems[0].SubItems[1].Text;
                string contactid = ((CallListItem)listCalls.SelectedItems[0].Tag).strContactID; 

                if (contactid != null)
                {
                    m_appl.ShowContact(contactid, false);
                }
                else
                {
                    m_appl.CreateContact(name, number);
                }
            }
        }

        private void DialClick()
        {
            if (listCalls.SelectedItems.Count > 0)
            {
                string number = listCalls.SelectedItems[0].SubItems[1].Text;
                
                // Calls only when there is a number and the dialer's CheckMakeCall allows it.
                if (number.Length > 0 && m_appl.CheckMakeCall())
                {
                    m_appl.MakeCallFromCallList(number);
                }
            }
        }

        /// <summary>
        /// Closing goes through the dialer, which owns this window's visibility.
        /// </summary>
        private void CloseClick()
        {
            // close call list (same as CallList_Closing)
            m_appl.ShowCallList(m_type, false);
        }

        /// <summary>
        /// Informs the dialer whichever way the window is closed, so it can update its state for
        /// this list type.
        /// </summary>
        private void CallList_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            m_appl.CallListClosing(m_type);
        }

        /// <summary>
        /// Removes the entry from the dialer's store first, then from the view, and then moves the
        /// selection. The row that shifts into the freed index is selected, or the first row if the
        /// deleted row was last. For example, with 3 rows, deleting index 2 leaves 2 rows, 2 is not
        /// less than 2, so row 0 is selected.
        /// </summary>
        private void DeleteClick()
        {
            if (listCalls.SelectedItems.Count > 0)
            {
                m_appl.RemoveCallFromCallList(m_type, (CallListItem)listCalls.SelectedItems[0].Tag);
                int nIndex = listCalls.SelectedItems[0].Index;
                listCalls.Items.Remove(listCalls.SelectedItems[0]);
                if (listCalls.Items.Count > 0)
                {
                    if (nIndex < listCalls.Items.Count)
                    {
                        listCalls.Items[nIndex].Selected = true;
                    }
                    else
                    {
                        listCalls.Items[0].Selected = true;
                    }
                }
            }
        }

        #endregion

        #region designer

        /// <summary>
        /// Clicking the current sort column flips the direction; clicking another column sorts by
        /// it ascending.
        /// </summary>
        private void listCalls_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            if (this.sortColIndex == e.Column)
            {
                this.ascending = !ascending; // switch sort order
            }
            else
            {
                this.sortColIndex = e.Column;
                this.ascending = true;
            }

            SortList();
        }

        private void toolBar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
        {
            // The buttons are told apart by the integer Tag assigned in InitializeComponent, so
            // those Tag values must stay in step with these cases.
            switch ((int)e.Button.Tag) // we cannot switch on e.Button, unfortunately
            {
                case 0: // dial
                    DialClick();
                    break;
                case 1: // contact
                    ContactClick();
                    break;

                case 2: // delete
                    DeleteClick();
                    break;
                case 3: // close
                    CloseClick();
                    break;
            }
        }
        #endregion

        #region Designer generated Code

        /// <summary>
        /// The 22-pixel top padding of panelBottom matches the toolbar height, so the docked list
        /// sits below the toolbar rather than under it. The designer captions are replaced by the
        /// resource strings in InitControls.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(CallList));
            this.toolBar = new System.Windows.Forms.ToolBar();
            this.toolBarBtnDial = new System.Windows.Forms.ToolBarButton();
            this.toolBarBtnContact = new System.Windows.Forms.ToolBarButton();
            this.toolBarBtnDelete = new System.Windows.Forms.ToolBarButton();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.listCalls = new System.Windows.Forms.ListView();
            this.colHdrName = new System.Windows.Forms.ColumnHeader();
            this.colHdrNumber = new System.Windows.Forms.ColumnHeader();
            this.colHdrDateTime = new System.Windows.Forms.ColumnHeader();
            this.panelBottom = new System.Windows.Forms.Panel();
            this.panelBottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolBar
            // 
            this.toolBar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
            this.toolBar.AutoSize = false;
            this.toolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
                                                                                        this.toolBarBtnDial,
                                                                                        this.toolBarBtnContact,
                                                                                        this.toolBarBtnDelete});
            this.toolBar.Dock = System.Windows.Forms.DockStyle.None;
            this.toolBar.DropDownArrows = true;
            this.toolBar.ImageList = this.imageList;
            this.toolBar.Location = new System.Drawing.Point(0, 0);
            this.toolBar.Name = "toolBar";
            this.toolBar.ShowToolTips = true;
            this.toolBar.Size = new System.Drawing.Size(380, 22);
            this.toolBar.TabIndex = 3;
            this.toolBar.TextAlign = System.Windows.Forms.ToolBarTextAlign.Right;
            this.toolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar_ButtonClick);
            // 
            // toolBarBtnDial
            // 
            this.toolBarBtnDial.ImageIndex = 5;
            this.toolBarBtnDial.Tag = 0;
            this.toolBarBtnDial.Text = "Dial";
            this.toolBarBtnDial.ToolTipText = "Dial number";
            // 
            // toolBarBtnContact
            // 
            this.toolBarBtnContact.ImageIndex = 0;
            this.toolBarBtnContact.Tag = 1;
            this.toolBarBtnContact.Text = "Add contact";
            this.toolBarBtnContact.ToolTipText = "Create new Outlook contact";
            // 
            // toolBarBtnDelete
            // 
            this.toolBarBtnDelete.ImageIndex = 1;
            this.toolBarBtnDelete.Tag = 2;
            this.toolBarBtnDelete.Text = "Delete";
            this.toolBarBtnDelete.ToolTipText = "Delete entry";
            // 
            // imageList
            // 
            this.imageList.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // listCalls
            // 
            this.listCalls.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                         this.colHdrName,
                                                                                         this.colHdrNumber,
                                                                                         this.colHdrDateTime});
            this.listCalls.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listCalls.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.listCalls.FullRowSelect = true;
            this.listCalls.HideSelection = false;
            this.listCalls.LabelWrap = false;
            this.listCalls.Location = new System.Drawing.Point(0, 22);
            this.listCalls.MultiSelect = false;
            this.listCalls.Name = "listCalls";
            this.listCalls.Size = new System.Drawing.Size(372, 104);
            this.listCalls.TabIndex = 0;
            this.listCalls.View = System.Windows.Forms.View.Details;
            this.listCalls.Click += new System.EventHandler(this.listCalls_Click);
            this.listCalls.DoubleClick += new System.EventHandler(this.listCalls_DoubleClick);
            this.listCalls.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listCalls_ColumnClick);
            this.listCalls.SelectedIndexChanged += new System.EventHandler(this.listCalls_SelectedIndexChanged);
            // 
            // colHdrName
            // 
            this.colHdrName.Text = "Name";
            this.colHdrName.Width = 122;
            // 
            // colHdrNumber
            // 
            this.colHdrNumber.Text = "Number";
            this.colHdrNumber.Width = 110;
            // 
            // colHdrDateTime
            // 
            this.colHdrDateTime.Text = "Date/Time";
            this.colHdrDateTime.Width = 120;
            // 
            // panelBottom
            // 
            this.panelBottom.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                       this.listCalls});
            this.panelBottom.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelBottom.DockPadding.Top = 22;
            this.panelBottom.Location = new System.Drawing.Point(0, 0);
            this.panelBottom.Name = "panelBottom";
            this.panelBottom.Size = new System.Drawing.Size(372, 126);
            this.panelBottom.TabIndex = 2;
            // 
            // CallList
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(372, 126);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                          this.toolBar,
                                                                          this.panelBottom});
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "CallList";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Answered calls";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.CallList_Closing);
            this.panelBottom.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
