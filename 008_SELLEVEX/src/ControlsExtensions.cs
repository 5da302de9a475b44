/*
 * Selects or clears the first row of a DataGrid or ListView depending on whether the control is
 * shown. A list that becomes visible starts with its top item selected, and a hidden one keeps no
 * selection.
 */
using System.Windows;
using System.Windows.Controls;

namespace SELLEVEX
{
    public static class ControlsExtensions
    {
        public static void SelectFirstItem(this DataGrid dg, Visibility visibility)
        {
            if (visibility == Visibility.Visible)
            {
                if (dg.Items.Count > 0)
                {
                    var itm = dg.Items[0];
                    dg.CurrentItem = itm;
                    dg.SelectedItem = itm;
                }
            }
            else
            {
                dg.SelectedIndex = -1;
            }

            // This runs in both branches, so even a hidden grid is scrolled back to its first row.
            if (dg.Items.Count > 0)
                dg.ScrollIntoView(dg.Items[0]);
        }

        public static void SelectFirstItem(this ListView lv, Visibility visibility)
        {
            if (visibility == Visibility.Visible)
            {
                if (lv.Items.Count > 0)
                {
                    lv.SelectedIndex = 0;
                }
            }
            else
            {
                lv.SelectedIndex = -1;
            }
        }
    }
}
