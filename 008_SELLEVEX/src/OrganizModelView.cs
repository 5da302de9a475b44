/*
 * Wraps an OrganizModel for display. It shows a Deleted marker and a newline-joined list of the
 * Post values of contacts whose Surname matches "СМДО" through EqualsIgnoreCase. Contacts with an
 * empty Post are skipped.
 */
using SylaVia;
using GarbeVio;
using System;
using System.Linq;
using System.Windows;

namespace SELLEVEX
{
    public sealed class OrganizModelView
    {
        public OrganizModel Organiz
        {
            get;
            private set;
        }

        public string SmdoCodes
        {
            get;
            private set;
        }

        public Visibility DeletedVisibility
        {
            get;
            private set;
        }



        public OrganizModelView(OrganizModel organiz)
        {
            Organiz = organiz;
            UpdateSmdoCodes();
            // Worked out once here, so a later change to Organiz.Deleted is not reflected.
            DeletedVisibility = Organiz.Deleted ? Visibility.Visible : Visibility.Hidden;
        }



        /// <summary>
        /// Must be called again after ContactList changes. Nothing raises a change notification, so
        /// a bound view needs to be refreshed by whoever calls this.
        /// </summary>
        public void UpdateSmdoCodes()
        {
            SmdoCodes = string.Join(Environment.NewLine, Organiz
                .ContactList
                .Where(x => x.Surname.EqualsIgnoreCase("СМДО")
                            && string.IsNullOrEmpty(x.Post) == false)
                .Select(x => x.Post));
        }
    }
}
