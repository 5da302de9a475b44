/*
 * Describes one organization with its identifiers, hierarchy link, deletion flag, details and
 * contacts. ToString and GetShortInfo produce display text.
 */
using GarbeVio;
using System;
using System.Collections.Generic;

namespace SylaVia
{
    public class OrganizModel
    {
        public OrganizModel(int isn, string name)
        {
            Isn = isn;
            Name = name;
        }
        /// <summary>
        /// parentIsn is converted through its string form. If that string does not parse as an int,
        /// ParentIsn stays 0. Only this constructor creates ContactList; the two-argument one
        /// leaves it null.
        /// </summary>
        public OrganizModel(string due, int isn, dynamic parentIsn, bool isNode, string name, bool deleted, string fullName, string inn, string addr)
            : this(isn, name)
        {
            // Из-за того что в базе может быть мусор, не дающий
            // выполнить декларативное преобразование типо, преобразование
            // ведем вручную.
            if (int.TryParse(Convert.ToString(parentIsn), out int a))
                ParentIsn = a;

            // A node is treated as not expandable, so IsExpandable is the inverse of isNode.
            IsExpandable = !isNode;
            DCode = due;
            Deleted = deleted;
            FullName = fullName;
            Inn = inn;
            Addr = addr;
            ContactList = new List<ContactModel>();
        }

        public int ParentIsn { get; private set; }
        public string DCode { get; private set; }
        public int Isn { get; private set; }
        public bool IsExpandable { get; private set; }
        public string Name { get; private set; }
        public bool Deleted { get; private set; }
        public string FullName { get; private set; }
        public string Inn { get; private set; }

        public string Addr { get; }

        public List<ContactModel> ContactList { get; private set; }

        public override string ToString()
        {
            return Name;
        }

        public string GetShortInfo()
        {
            // Builds a slash-separated line with name, tax number and the deleted flag, the flag
            // rendered by ToHumanStr.
            return Name + "/УНП:" + Inn + "/Удалён:" + Deleted.ToHumanStr();
        }
    }

}
