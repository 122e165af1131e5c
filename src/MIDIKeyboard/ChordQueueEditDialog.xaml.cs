/*
 * Lets the user reorder a list of chord pad settings. The list box shows one item per entry by
 * name; each move button reorders ChordPadList itself, rebuilds the list box and reselects the
 * moved entries at their new positions. Several selected entries move together and keep their
 * spacing. A caller that assigns its own list sees the new order whether the dialog ends with OK
 * or Cancel.
 */
namespace MIDIKeyboard
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using MIDIKeyboard.DataStructures;

    public partial class ChordQueueEditDialog : Window
    {
        public List<ChordPadSettings> ChordPadList { get; set; } = new List<ChordPadSettings>();

        public ChordQueueEditDialog()
        {
            InitializeComponent();
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateList();
        }

        /// <summary>
        /// Rebuilds in list order, so each item's index equals its entry's index in ChordPadList,
        /// which MoveListEntry relies on.
        /// </summary>
        private void UpdateList()
        {
            ChordListBox.Items.Clear();

            foreach (var settings in this.ChordPadList)
            {
                var lbi = new ListBoxItem() { Content = settings.Name };
                ChordListBox.Items.Add(lbi);
            }
        }

        private void ChordListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void btnQueueUp_Click(object sender, RoutedEventArgs e)
        {
            MoveListEntry(false, false);
            ChordListBox.Focus();
        }

        private void btnQueueDown_Click(object sender, RoutedEventArgs e)
        {
            MoveListEntry(true, false);
            ChordListBox.Focus();
        }

        private void btnQueueTop_Click(object sender, RoutedEventArgs e)
        {
            MoveListEntry(false, true);
            ChordListBox.Focus();
        }

        private void btnQueueBottom_Click(object sender, RoutedEventArgs e)
        {
            MoveListEntry(true, true);
            ChordListBox.Focus();
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// movetoend shifts every selected entry by the same amount so the outermost reaches the
        /// end, instead of one step. Each move inserts an entry's Clone() at its target and removes
        /// the original.
        /// </summary>
        private void MoveListEntry(bool MoveDown, bool movetoend)
        {
            if (ChordListBox.SelectedItems.Count == 0)
            {
                return;
            }

            var maxind = 0;
            var indlist = new List<int>();
            for (var n = 0; n < ChordListBox.SelectedItems.Count; n++)
            {
                indlist.Add(ChordListBox.Items.IndexOf(ChordListBox.SelectedItems[n]));
                if (indlist[n] > maxind)
                {
                    maxind = indlist[n];
                }
            }

            // Now the distance from the lowest selected item to the end: 5 items with {1, 3}
            // selected gives 2.
            maxind = ChordListBox.Items.Count - maxind;
            indlist.Sort();
            if (MoveDown)
            {
                if (movetoend)
                {
                    // Bottom-up keeps unmoved indices valid. With {1, 3} in 5 items the order
                    // becomes 0, 2, 1, 4, 3, the moved entries landing at index + maxind − 1: 2
                    // and 4.
                    for (var n = indlist.Count - 1; n > -1; n--)
                    {
                        this.ChordPadList.Insert(indlist[n] + maxind, (ChordPadSettings)this.ChordPadList[indlist[n]].Clone());
                        this.ChordPadList.RemoveAt(indlist[n]);
                    }

                    this.UpdateList();
                    this.ChordListBox.SelectedItems.Clear();
                    for (var n = 0; n < indlist.Count; n++)
                    {
                        ChordListBox.SelectedItems.Add(ChordListBox.Items.GetItemAt(indlist[n] + maxind - 1));
                    }
                }
                else
                {
                    // One step down is refused if the last item is selected.
                    for (var n = indlist.Count - 1; n > -1; n--)
                    {
                        if (indlist[n] > ChordListBox.Items.Count - 2)
                        {
                            return;
                        }
                    }

                    // Insert at index + 2 and remove at index swaps with the entry below;
                    // bottom-up order lets a block such as {1, 2} move as a unit.
                    for (var n = indlist.Count - 1; n > -1; n--)
                    {
                        this.ChordPadList.Insert(indlist[n] + 2, (ChordPadSettings)this.ChordPadList[indlist[n]].Clone());
                        this.ChordPadList.RemoveAt(indlist[n]);
                    }

                    this.UpdateList();
                    this.ChordListBox.SelectedItems.Clear();
                    for (var n = 0; n < indlist.Count; n++)
                    {
                        ChordListBox.SelectedItems.Add(ChordListBox.Items.GetItemAt(indlist[n] + 1));
                    }
                }
            }
            else
            {
                if (movetoend)
                {
                    // Each clone lands above its original, so the original is removed one place
                    // lower; {2, 4} ends at 0 and 2.
                    for (var n = 0; n < indlist.Count; n++)
                    {
                        this.ChordPadList.Insert(indlist[n] - indlist[0], (ChordPadSettings)this.ChordPadList[indlist[n]].Clone());
                        this.ChordPadList.RemoveAt(indlist[n] + 1);
                    }

                    this.UpdateList();
                    this.ChordListBox.SelectedItems.Clear();
                    for (var n = 0; n < indlist.Count; n++)
                    {
                        ChordListBox.SelectedItems.Add(ChordListBox.Items.GetItemAt(indlist[n] - indlist[0]));
                    }
                }
                else
                {
                    for (var n = indlist.Count - 1; n > -1; n--)
                    {
                        // One step up is refused if the first item is selected.
                        if (indlist[n] < 1)
                        {
                            return;
                        }
                    }

                    for (var n = 0; n < indlist.Count; n++)
                    {
                        this.ChordPadList.Insert(indlist[n] - 1, (ChordPadSettings)this.ChordPadList[indlist[n]].Clone());
                        this.ChordPadList.RemoveAt(indlist[n] + 1);
                    }

                    this.UpdateList();
                    this.ChordListBox.SelectedItems.Clear();
                    for (var n = 0; n < indlist.Count; n++)
                    {
                        ChordListBox.SelectedItems.Add(ChordListBox.Items.GetItemAt(indlist[n] - 1));
                    }
                }
            }
        }

        /// <summary>
        /// Unchecked gives Multiple, where each click toggles an item; checked gives Extended,
        /// where Shift and Ctrl extend the selection.
        /// </summary>
        private void chkMultiSel_Unchecked(object sender, RoutedEventArgs e)
        {
            ChordListBox.SelectionMode = SelectionMode.Multiple;
        }

        private void chkMultiSel_Checked(object sender, RoutedEventArgs e)
        {
            ChordListBox.SelectionMode = SelectionMode.Extended;
        }
    }
}
