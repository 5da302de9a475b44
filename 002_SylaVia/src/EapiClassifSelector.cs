/*
 * Queries the vocabulary behind HeadWrapper.HeadLink for non-deleted entries whose vocabulary name
 * equals the simple name of the requested type T. Each method builds a result set, attaches a
 * "Vocabulary" criterion, sets its fields, calls Fill and then reads the rows. The overloads
 * taking an ItemTypeKind also narrow by item type when one is given. With no HeadLink, single-item
 * methods return null and array methods an empty array.
 */
namespace SylaVia {
	static class EapiClassifSelector {
		public static T SelectOne<T>() where T: class, EApi.IBase {
			T rslt = null;
			if(HeadWrapper.HeadLink != null) {
				dynamic itemResultSet = HeadWrapper.HeadLink.GetResultSet();
				itemResultSet.Source = HeadWrapper.HeadLink.GetCriterion("Vocabulary");
				// typeof(T).Name drops namespace and generic arguments, so a type Ns.Unit is
				// looked up as "Unit".
				itemResultSet.Source.Vocabulary = typeof(T).Name;
				itemResultSet.Source.Select = "One";
				itemResultSet.Source.Deleted = "No";
				// Fill runs only after every criterion field is set, and Count and the indexer are
				// read only afterwards.
				itemResultSet.Fill();
				// Only the first row is used even when more match; the dynamic row is converted to
				// T at runtime.
				if(itemResultSet.Count > 0) rslt = itemResultSet[0];
			}
			return rslt;
		}

		public static T[] SelectMany<T>() where T : class, EApi.IBase {
			T[] rslt = new T[0];
			if(HeadWrapper.HeadLink != null) {
				dynamic itemResultSet = HeadWrapper.HeadLink.GetResultSet();
				itemResultSet.Source = HeadWrapper.HeadLink.GetCriterion("Vocabulary");
				itemResultSet.Source.Vocabulary = typeof(T).Name;
				itemResultSet.Source.Select = "Many";
				itemResultSet.Source.Deleted = "No";
				itemResultSet.Fill();
				// Sized from Count after Fill, so zero matches give an empty array, never null.
				rslt = new T[itemResultSet.Count];
				for(int i = 0; i < itemResultSet.Count; i++) rslt[i] = itemResultSet[i];
			}
			return rslt;
		}

		public static T SelectOne<T>(ItemTypeKind? itemType) where T : class, EApi.IBase {
			if(HeadWrapper.HeadLink != null) {
				dynamic itemResultSet = HeadWrapper.HeadLink.GetResultSet();
				itemResultSet.Source = HeadWrapper.HeadLink.GetCriterion("Vocabulary");
				itemResultSet.Source.Vocabulary = typeof(T).Name;
				itemResultSet.Source.Select = "One";
				itemResultSet.Source.Deleted = "No";
				// A null itemType leaves ItemType unset, so nothing is filtered by item type;
				// otherwise the enum member's name is sent as text.
				if(itemType != null) itemResultSet.Source.ItemType = itemType.ToString();
				itemResultSet.Fill();
				if(itemResultSet.Count > 0) return itemResultSet[0];
			}
			return null;
		}

		public static T[] SelectMany<T>(ItemTypeKind? itemType) where T : class, EApi.IBase {
			T[] rslt = new T[0];
			if(HeadWrapper.HeadLink != null) {
				dynamic itemResultSet = HeadWrapper.HeadLink.GetResultSet();
				itemResultSet.Source = HeadWrapper.HeadLink.GetCriterion("Vocabulary");
				itemResultSet.Source.Vocabulary = typeof(T).Name;
				itemResultSet.Source.Select = "Many";
				itemResultSet.Source.Deleted = "No";
				// Same item-type narrowing as the single-item overload.
				if(itemType != null) itemResultSet.Source.ItemType = itemType.ToString();
				itemResultSet.Fill();
				rslt = new T[itemResultSet.Count];
				for(int i = 0; i < itemResultSet.Count; i++) rslt[i] = itemResultSet[i];
			}
			return rslt;
		}
	}
}
