/*
 * Holds one citizen record and fills it from either an ADO.NET DataRow or a Json.NET JObject,
 * mapping each source's column or property names onto the same properties. Both fill methods
 * decode sex the same way and build the Addresses array. The DataRow path always yields exactly
 * one address, the JSON path one per element of its addresses array. All setters except Ves are
 * internal, so outside code only reads the record.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SylaVia
{
	public sealed class CitizenViewModel
	{
		public int Isn { get; internal set; }

		public string Fio { get; internal set; }

		public string Email { get; internal set; }

		public string Phone { get; internal set; }

		public string Note { get; internal set; }

		public CitizenStatus Status { get; internal set; }

		public int Ves { get; set; }

		public CitizenAddress[] Addresses { get; internal set; }

		/// <summary>
		/// Gives null when Addresses is null or empty.
		/// </summary>
		public CitizenAddress FirstAddress => Addresses?.FirstOrDefault() ?? null;

		public string Inn { get; internal set; }

		public string Snils { get; internal set; }

		public SexKind Sex { get; internal set; }

		public string PassSerial { get; internal set; }

		public string PassNumber { get; internal set; }

		public string PassGiven { get; internal set; }

		public AddrCategory Category { get; internal set; }

		/// <summary>
		/// Collapses each run of spaces to one and splits on single spaces, so "A  B   C" gives [A,
		/// B, C]; Fio must be non-null or Contains throws.
		/// </summary>
		public List<string> GetFioArr()
		{
			var fio = Fio;
			while (fio.Contains("  "))
				fio = fio.Replace("  ", " ");
			return fio.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries).ToList();
		}

		/// <summary>
		/// Throws when source is not a DataRow; every named column must exist in the row's table or
		/// the indexer throws.
		/// </summary>
		internal void FillByEapi(object source)
		{
			if (source is DataRow row)
			{
				var isn = Convert.ToInt32(row["isn_citizen"]);
				var fio = Convert.ToString(row["citizen_surname"]);
				var idx = Convert.ToString(row["zipcode"]);
				var city = Convert.ToString(row["citizen_city"]);
				var addr = Convert.ToString(row["citizen_addr"]);
				var email = Convert.ToString(row["e_mail"]);
				var phone = Convert.ToString(row["phone"]);
				var note = Convert.ToString(row["note"]);

				Isn = isn;
				Fio = fio;
				Email = email;
				Phone = phone;
				Note = note;

				Inn = Convert.ToString(row["inn"]);
				Snils = Convert.ToString(row["snils"]);
				var sex = Convert.ToString(row["sex"]);
				// An empty sex value gives none; "0" maps to Муж and any other non-empty value to
				// Жен.
				if (string.IsNullOrEmpty(sex))
					Sex = SexKind.none;
				else Sex = sex == "0" ? SexKind.Муж : SexKind.Жен;

				PassSerial = Convert.ToString(row["series"]);
				PassNumber = Convert.ToString(row["n_pasport"]);
				PassGiven = Convert.ToString(row["given"]);

				var cat = Convert.ToString(row["acname"]);
				// Category is set only when acname has text, otherwise it keeps its previous
				// value.
				if (!string.IsNullOrEmpty(cat))
					Category = new AddrCategory(Convert.ToInt32(row["ISN_ADDR_CATEGORY"]), cat);

				// The row carries a single flat address, so a one-element array is built from it.
				Addresses = new CitizenAddress[1];
				Addresses[0] = new CitizenAddress();
				Addresses[0].City = city;
				Addresses[0].Address = addr;
				Addresses[0].ZipCode = idx;

				var rdue = Convert.ToString(row["regDue"] ?? null);
				// A region is attached only when regDue has text.
				if (!string.IsNullOrEmpty(rdue))
					Addresses[0].Region = new DpRegion(row["regIsn"], row["regDue"], row["regName"], row["regOkato"]);
			}
			else
				throw new Exception("Source must be as DataRow");
		}

		/// <summary>
		/// Throws when item is not a JObject; fields are read through dynamic member access.
		/// </summary>
		internal void FillByGraf(dynamic item)
		{
			if (item is Newtonsoft.Json.Linq.JObject)
			{
				Isn = Convert.ToInt32(item["isnCitizen"]);
				Fio = (string)item.citizenSurname;
				Email = (string)item.eMail;
				Phone = (string)item.phone;
				Note = (string)item.note;

				if (item.addrCategoryCl != null)
					Category = new AddrCategory(item.addrCategoryCl.isnLclassif, item.addrCategoryCl.classifName);
				Inn = (string)item.inn;
				Snils = (string)item.snils;
				var sex = Convert.ToString(item.sex);
				if (string.IsNullOrEmpty(sex))
					Sex = SexKind.none;
				else Sex = sex == "0" ? SexKind.Муж : SexKind.Жен;

				PassSerial = (string)item.series;
				PassNumber = (string)item.nPasport;
				PassGiven = (string)item.given;

				// The array length matches the addresses array, and each address gets a region
				// only when its regionCl is present.
				Addresses = new CitizenAddress[item.addresses.Count];
				for (var i = 0; i < item.addresses.Count; i++)
				{
					var row = item.addresses[i];
					var address = new CitizenAddress();
					address.Address = row.addres;
					address.City = row.settlement;
					address.ZipCode = row.zipcode;
					if (row.regionCl != null)
						address.Region = new DpRegion(row.regionCl.isnNode, row.regionCl.due, row.regionCl.classifName, row.regionCl.codOkato);
					Addresses[i] = address;
				}
			}
			else
				throw new Exception("Source must be as JObject");
		}
	}
}
