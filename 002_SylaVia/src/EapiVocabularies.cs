/*
 * Reads classifier vocabularies as typed arrays. It builds a "Vocabulary" criterion on a dynamic
 * result set from HeadWrapper.HeadLink, fills the result set, and turns each row into a new item
 * through FillByEapiSource. Each public select method only picks the vocabulary kind and item type
 * for the shared generic helper. The link selector also calls FillBackLink on every returned item.
 * The async search waits briefly, then delegates to ApiQueries.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Data.SqlClient;
using GarbeVio;


namespace SylaVia
{
  /// <summary>
  /// Набор запросов к справочникам Дело
  /// </summary>
  public sealed class EapiVocabularies : _BaseSubProvider, IVocabularies
  {
    internal EapiVocabularies(IDeloProvider owner) : base(owner) { }

    #region [+] МЕТОДЫ и ФУНКЦИИ ОБЩЕЙ ДОСТУПНОСТИ ...

    /// <summary>
    /// The new() constraint lets each row become a fresh instance; zero rows yield an empty array.
    /// </summary>
    private T[] SelectClassif<T>(VocabularyKind vk, ClassifSelectorOptions cso) where T : class, IClassifList, new()
    {
      // Null options become defaults, so the criterion still receives a Select value.
      if (cso == null)
        cso = new ClassifSelectorOptions();

      dynamic HeadResultSet = HeadWrapper.HeadLink.GetResultSet();
      // The criterion must be attached as Source before its properties are set below.
      HeadResultSet.Source = HeadWrapper.HeadLink.GetCriterion("Vocabulary");
      
      HeadResultSet.Source.Vocabulary = vk.ToString();
      HeadResultSet.Source.Select = cso.Select.ToString();

      // Optional filters are set only when given, leaving the criterion's own defaults otherwise;
      // ItemType is passed as its enum name.
      if (cso.Deleted.HasValue)
        HeadResultSet.Source.Deleted = cso.Deleted;

      if (!String.IsNullOrEmpty(cso.BaseUID))
        HeadResultSet.Source.Base = cso.BaseUID;

      if (cso.ItemType.HasValue)
        HeadResultSet.Source.ItemType = cso.ItemType.ToString();

      // Count is read only after Fill, so the array size matches the loaded rows.
      HeadResultSet.Fill();

      T[] Items = new T[HeadResultSet.Count];
      int i = 0;
      while (i < HeadResultSet.Count)
      {
        T Item = new T();
        Item.FillByEapiSource(HeadResultSet[i]);
        Items[i] = Item;
        i += 1;
      }

      return Items;
    }

    #endregion

    #region [+] IVocabularies Members ...

    public Category_CL[] Category_Select(ClassifSelectorOptions cso)
    { return SelectClassif<Category_CL>(VocabularyKind.Category, cso); }

    public Citizen_CL[] Citizen_Select(ClassifSelectorOptions cso)
    { return SelectClassif<Citizen_CL>(VocabularyKind.Citizen, cso); }

    public Delivery_CL[] Delivery_Select(ClassifSelectorOptions cso)
    { return SelectClassif<Delivery_CL>(VocabularyKind.Delivery, cso); }

    public Department_CL[] Department_Select(ClassifSelectorOptions cso)
    { return SelectClassif<Department_CL>(VocabularyKind.Department, cso); }

    public DocGroup_CL[] DocGroup_Select(ClassifSelectorOptions cso)
    { return SelectClassif<DocGroup_CL>(VocabularyKind.DocGroup, cso); }

    public Link_CL[] Link_Select(ClassifSelectorOptions cso)
    {
      Link_CL[] Result = SelectClassif<Link_CL>(VocabularyKind.Link, cso);
      // Back links are filled only after the whole array has been built.
      foreach (Link_CL FLink in Result)
        FLink.FillBackLink();
      return Result;
    }

    public Organiz_CL[] Organiz_Select(ClassifSelectorOptions cso)
    { return SelectClassif<Organiz_CL>(VocabularyKind.Organiz, cso); }

    public Region_CL[] Regions_Select(ClassifSelectorOptions cso)
    { return SelectClassif<Region_CL>(VocabularyKind.Regions, cso); }

    public Rubric_CL[] Rubric_Select(ClassifSelectorOptions cso)
    { return SelectClassif<Rubric_CL>(VocabularyKind.Rubric, cso); }

    public Security_CL[] Security_Select(ClassifSelectorOptions cso)
    { return SelectClassif<Security_CL>(VocabularyKind.Security, cso); }

    public SignKind_CL[] SignKind_Select(ClassifSelectorOptions cso)
    { return SelectClassif<SignKind_CL>(VocabularyKind.SignKind, cso); }

    public async Task<Object[]> GetClassifItemsAsync(VocabularyKind vk, ClassifSearcherOptions cso)
    {
      // A 10 ms delay comes before the synchronous query; results are untyped objects.
      await Task.Delay(10);
      return ApiQueries.GetClassifItems(vk, cso);
    }

    #endregion
  }

}
