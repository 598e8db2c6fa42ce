/*
 * Builds searchable material entries from two sources and keeps them linked. Local entries come
 * from the libraries read through MaterialLibraryService, and web entries come from a
 * SolidWorksMaterialCatalog. Every entry carries a space-joined SearchText that Search filters by
 * words. A web entry shows one standard and one condition state at a time, and switching either
 * rebuilds its previewed Material through SolidWorksMaterialImportService. Web and local entries
 * are paired by a category-path-plus-name key. The pairing only counts library entries whose file
 * resolves to the default library path, and it sets IsLocal on web entries. EnsureLibraryMaterial
 * imports a web entry into a library, or returns a local entry's existing library and material.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolidWorks.Interop.sldworks;
using ralroto.Models.Materials;

namespace ralroto.Services.Materials
{
	internal sealed class MaterialSearchService
	{
		/// <summary>
		/// Supplies each library's materials and the default library path that decides which
		/// entries count as the application library.
		/// </summary>
		private readonly MaterialLibraryService libraryService;

		public MaterialSearchService()
			: this(new MaterialLibraryService())
		{
		}

		internal MaterialSearchService(MaterialLibraryService libraryService)
		{
			this.libraryService = libraryService ?? throw new ArgumentNullException("libraryService");
		}

		/// <summary>
		/// Null libraries are skipped. Each material becomes one local entry, and the entries keep
		/// library order and then material order.
		/// </summary>
		public List<MaterialSearchItem> GetLibraryItems(IEnumerable<MaterialLibraryInfo> libraries)
		{
			return (libraries ?? Enumerable.Empty<MaterialLibraryInfo>())
				.Where(library => library != null)
				.SelectMany(library => libraryService
					.GetMaterials(library)
					.Select(material => CreateLibraryItem(library, material)))
				.ToList();
		}

		/// <summary>
		/// Each material with at least one non-blank standard yields one entry previewing its first
		/// standard, and entries are sorted by preview name regardless of culture case. Materials
		/// without standards are left out.
		/// </summary>
		public List<MaterialSearchItem> GetWebItems(SolidWorksMaterialCatalog catalog, string sourceName)
		{
			if (catalog == null || catalog.Materials == null)
			{
				return new List<MaterialSearchItem>();
			}

			return catalog.Materials
				.Where(material => material != null && GetStandards(material).Count > 0)
				.Select(material =>
				{
					List<string> standards = GetStandards(material);
					// A null condition key makes CreateWebItem fall back to the material's own
					// ConditionKey.
					return CreateWebItem(material, standards[0], null, sourceName);
				})
				.OrderBy(item => item.Material.Name, StringComparer.CurrentCultureIgnoreCase)
				.ToList();
		}

		/// <summary>
		/// Blank or null values stay in the list, and JoinSearchTexts drops them later.
		/// </summary>
		internal static List<string> GetWebSearchTexts(SolidWorksMaterial material)
		{
			List<string> texts = new List<string>
			{
				material.DisplayName,
				material.Code,
				material.Designation,
				material.Description,
				material.DefaultDescription,
				material.Hardness,
				material.Group == null ? "" : material.Group.Name,
				material.Group == null ? "" : material.Group.DefaultName
			};
			texts.AddRange(material.AlternativeDesignations ?? new List<string>());
			return texts;
		}

		private static MaterialSearchItem CreateLibraryItem(MaterialLibraryInfo library, MaterialInfo material)
		{
			return new MaterialSearchItem
			{
				Material = material,
				Library = library,
				SourceName = library.Name ?? "",
				SearchText = JoinSearchTexts(GetMaterialTexts(material)),
				IsLocal = true
			};
		}

		/// <summary>
		/// SetWebPreview must run before SearchText is built, because GetMaterialTexts reads
		/// item.Material, which only the preview sets.
		/// </summary>
		private static MaterialSearchItem CreateWebItem(
			SolidWorksMaterial material,
			string standard,
			string conditionKey,
			string sourceName)
		{
			List<string> standards = GetStandards(material);
			List<SolidWorksMaterialState> states = SolidWorksMaterialImportService.GetSelectableStates(material);
			// The state whose key matches is chosen with IsSameConditionKey. If none matches, the
			// preview is built with a null state.
			string key = conditionKey ?? material.ConditionKey;
			var item = new MaterialSearchItem
			{
				WebMaterial = material,
				WebStandards = standards,
				WebStates = states,
				SourceName = sourceName ?? ""
			};
			SetWebPreview(
				item,
				standard,
				states.Find(state => SolidWorksMaterialImportService.IsSameConditionKey(state.ConditionKey, key)));
			item.SearchText = JoinSearchTexts(GetMaterialTexts(item.Material)
				.Concat(GetWebSearchTexts(material))
				.Concat(standards)
				.Concat(GetStateSearchTexts(states)));
			return item;
		}

		private static void SetWebPreview(
			MaterialSearchItem item,
			string standard,
			SolidWorksMaterialState state)
		{
			item.WebStandard = standard;
			item.WebState = state;
			item.Material = SolidWorksMaterialImportService
				.CreateMutation(
					item.WebMaterial,
					standard,
					state == null ? null : state.ConditionKey)
				.Material;
		}

		/// <summary>
		/// State texts join the search text only when there is a choice of at least two states, so
		/// a single state adds nothing.
		/// </summary>
		private static IEnumerable<string> GetStateSearchTexts(List<SolidWorksMaterialState> states)
		{
			return states.Count < 2
				? Enumerable.Empty<string>()
				: states.SelectMany(GetStateTexts);
		}

		private static IEnumerable<string> GetStateTexts(SolidWorksMaterialState state)
		{
			return new[]
			{
				state.ConditionCode,
				state.Condition,
				state.DefaultCondition,
				state.Hardness
			};
		}

		/// <summary>
		/// Standards are trimmed, blank ones are dropped, and exact duplicates are removed. For
		/// example, " EN 10025" and "EN 10025" merge, but "EN" and "en" both stay.
		/// </summary>
		private static List<string> GetStandards(SolidWorksMaterial material)
		{
			return (material.Standards ?? new List<string>())
				.Where(standard => !string.IsNullOrWhiteSpace(standard))
				.Select(standard => standard.Trim())
				.Distinct(StringComparer.Ordinal)
				.ToList();
		}

		private static IEnumerable<string> GetMaterialTexts(MaterialInfo material)
		{
			return new[]
			{
				material.Name,
				material.CategoryPath,
				material.Description
			};
		}

		private static string JoinSearchTexts(IEnumerable<string> texts)
		{
			return string.Join(" ", texts.Where(text => !string.IsNullOrWhiteSpace(text)));
		}

		/// <summary>
		/// Builds the set of application-library keys once, then marks each web entry as local
		/// exactly when its preview key is in that set.
		/// </summary>
		public void UpdateLocalState(IEnumerable<MaterialSearchItem> webItems, IEnumerable<MaterialSearchItem> libraryItems)
		{
			HashSet<string> localKeys = new HashSet<string>(
				GetApplicationLibraryItems(libraryItems).Select(item => GetMaterialKey(item.Material)),
				StringComparer.OrdinalIgnoreCase);
			foreach (MaterialSearchItem item in (webItems ?? Enumerable.Empty<MaterialSearchItem>()).Where(item => item != null && item.IsWeb))
			{
				item.IsLocal = localKeys.Contains(GetMaterialKey(item.Material));
			}
		}

		public void SetWebStandard(MaterialSearchItem item, string standard, IEnumerable<MaterialSearchItem> libraryItems)
		{
			// Standards from GetStandards are never blank, so a null or blank standard always
			// exits here unchanged.
			if (item == null || !item.IsWeb || !item.WebStandards.Contains(standard ?? ""))
			{
				return;
			}

			// The current state is kept, and only the standard changes.
			SetWebPreview(item, standard, item.WebState);
			item.IsLocal = FindApplicationLibraryItem(item, libraryItems) != null;
		}

		public void SetWebState(MaterialSearchItem item, SolidWorksMaterialState state, IEnumerable<MaterialSearchItem> libraryItems)
		{
			if (item == null || !item.IsWeb || item.WebStates == null || !item.WebStates.Contains(state))
			{
				return;
			}

			SetWebPreview(item, item.WebStandard, state);
			item.IsLocal = FindApplicationLibraryItem(item, libraryItems) != null;
		}

		/// <summary>
		/// Matches by GetMaterialKey, case-insensitively, against application-library entries only,
		/// and returns the first hit.
		/// </summary>
		public MaterialSearchItem FindApplicationLibraryItem(MaterialSearchItem webItem, IEnumerable<MaterialSearchItem> libraryItems)
		{
			if (webItem == null || !webItem.IsWeb)
			{
				return null;
			}

			string key = GetMaterialKey(webItem.Material);
			return GetApplicationLibraryItems(libraryItems)
				.FirstOrDefault(item => string.Equals(GetMaterialKey(item.Material), key, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Searches every standard-and-state combination of each web entry for the generated
		/// library name equal to this entry's key. It returns a new entry set to that combination,
		/// not the entry from webItems.
		/// </summary>
		public MaterialSearchItem FindWebSource(MaterialSearchItem libraryItem, IEnumerable<MaterialSearchItem> webItems)
		{
			if (libraryItem == null || libraryItem.IsWeb || !IsApplicationLibrary(libraryItem.Library))
			{
				return null;
			}

			string key = GetMaterialKey(libraryItem.Material);
			foreach (MaterialSearchItem item in (webItems ?? Enumerable.Empty<MaterialSearchItem>()).Where(item => item != null && item.IsWeb))
			{
				MaterialSearchItem matchingItem = CreateMatchingWebItem(item, key);
				if (matchingItem != null)
				{
					return matchingItem;
				}
			}

			return null;
		}

		/// <summary>
		/// Only the query code is trimmed, so a web code with surrounding spaces never matches.
		/// </summary>
		public MaterialSearchItem FindWebItem(IEnumerable<MaterialSearchItem> webItems, string code)
		{
			return string.IsNullOrWhiteSpace(code)
				? null
				: (webItems ?? Enumerable.Empty<MaterialSearchItem>())
					.FirstOrDefault(item => item != null && item.IsWeb
						&& string.Equals(item.WebMaterial.Code, code.Trim(), StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Standards are tried in list order, and for each one the first state whose generated key
		/// matches wins. An entry with no states never matches.
		/// </summary>
		private static MaterialSearchItem CreateMatchingWebItem(MaterialSearchItem webItem, string key)
		{
			foreach (string standard in webItem.WebStandards)
			{
				SolidWorksMaterialState state = (webItem.WebStates ?? new List<SolidWorksMaterialState>())
					.FirstOrDefault(value => string.Equals(
						GetWebMaterialKey(webItem.WebMaterial, standard, value),
						key,
						StringComparison.OrdinalIgnoreCase));
				if (state == null)
				{
					continue;
				}

				MaterialSearchItem item = CreateWebItem(
					webItem.WebMaterial,
					standard,
					state.ConditionKey,
					webItem.SourceName);
				item.IsLocal = true;
				return item;
			}

			return null;
		}

		private IEnumerable<MaterialSearchItem> GetApplicationLibraryItems(IEnumerable<MaterialSearchItem> libraryItems)
		{
			return (libraryItems ?? Enumerable.Empty<MaterialSearchItem>())
				.Where(item => item != null && !item.IsWeb && IsApplicationLibrary(item.Library));
		}

		/// <summary>
		/// Path.GetFullPath makes relative and absolute spellings of the default library compare
		/// equal, and the comparison ignores case.
		/// </summary>
		private bool IsApplicationLibrary(MaterialLibraryInfo library)
		{
			return library != null
				&& !string.IsNullOrWhiteSpace(library.FilePath)
				&& string.Equals(Path.GetFullPath(library.FilePath), libraryService.GetDefaultLibraryPath(), StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// For example, CategoryPath "Steel" and Name "S235" give "Steel\nS235". A null material
		/// gives "", which matches only other empty keys.
		/// </summary>
		private static string GetMaterialKey(MaterialInfo material)
		{
			return material == null ? "" : material.CategoryPath + "\n" + material.Name;
		}

		/// <summary>
		/// Uses the same category-newline-name layout as GetMaterialKey, so a web combination can
		/// be compared with a saved library material.
		/// </summary>
		private static string GetWebMaterialKey(
			SolidWorksMaterial material,
			string standard,
			SolidWorksMaterialState state)
		{
			return SolidWorksMaterialImportService.GetCategoryPath(material.Group) + "\n" +
				SolidWorksMaterialImportService.GetLibraryMaterialName(material, standard, state);
		}

		/// <summary>
		/// Every word must occur in SearchText. For example, "steel 235" matches "Steel S235 …". An
		/// empty or all-space query has no words, so every non-null item passes.
		/// </summary>
		public List<MaterialSearchItem> Search(IEnumerable<MaterialSearchItem> items, string query)
		{
			string[] words = GetWords(query);
			return (items ?? Enumerable.Empty<MaterialSearchItem>())
				.Where(item => item != null && IsMatching(item, words))
				.ToList();
		}

		/// <summary>
		/// Switches the shown standard only when the query names another one. With standards
		/// ["EN","DIN"], current "EN" and query "din", it picks "DIN" and returns true. If the
		/// current standard already contains a query word, it returns false.
		/// </summary>
		public bool SelectMatchingStandard(MaterialSearchItem item, string query, IEnumerable<MaterialSearchItem> libraryItems)
		{
			if (item == null || !item.IsWeb)
			{
				return false;
			}

			string[] words = GetWords(query);
			if (words.Length == 0 || ContainsAnyWord(item.WebStandard, words))
			{
				return false;
			}

			string standard = item.WebStandards.FirstOrDefault(value => ContainsAnyWord(value, words));
			if (standard == null)
			{
				return false;
			}

			SetWebStandard(item, standard, libraryItems);
			return true;
		}

		/// <summary>
		/// Follows the same rule as SelectMatchingStandard, applied to condition states, and only
		/// when there are at least two states to choose from.
		/// </summary>
		public bool SelectMatchingState(MaterialSearchItem item, string query, IEnumerable<MaterialSearchItem> libraryItems)
		{
			if (item == null || !item.IsWeb || item.WebStates == null || item.WebStates.Count < 2)
			{
				return false;
			}

			string[] words = GetWords(query);
			if (words.Length == 0 || IsStateMatching(item.WebState, words))
			{
				return false;
			}

			SolidWorksMaterialState state = item.WebStates.FirstOrDefault(value => IsStateMatching(value, words));
			if (state == null)
			{
				return false;
			}

			SetWebState(item, state, libraryItems);
			return true;
		}

		private static bool IsStateMatching(SolidWorksMaterialState state, string[] words)
		{
			return state != null && ContainsAnyWord(JoinSearchTexts(GetStateTexts(state)), words);
		}

		/// <summary>
		/// A null separator array splits on whitespace characters.
		/// </summary>
		private static string[] GetWords(string query)
		{
			return (query ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		}

		private static bool IsMatching(MaterialSearchItem item, string[] words)
		{
			string text = item.SearchText ?? "";
			return words.All(word => text.IndexOf(word, StringComparison.CurrentCultureIgnoreCase) >= 0);
		}

		private static bool ContainsAnyWord(string text, string[] words)
		{
			return words.Any(word => (text ?? "").IndexOf(word, StringComparison.CurrentCultureIgnoreCase) >= 0);
		}

		/// <summary>
		/// Purposes from all web entries are merged by trimmed code, ignoring case. The first
		/// purpose seen for a code is kept, and the result is sorted by display name.
		/// </summary>
		public List<SolidWorksMaterialPurpose> GetPurposes(IEnumerable<MaterialSearchItem> webItems)
		{
			return (webItems ?? Enumerable.Empty<MaterialSearchItem>())
				.Where(item => item != null && item.IsWeb)
				.SelectMany(item => item.WebMaterial.Purposes ?? new List<SolidWorksMaterialPurpose>())
				.Where(purpose => purpose != null && !string.IsNullOrWhiteSpace(purpose.Code))
				.GroupBy(purpose => purpose.Code.Trim(), StringComparer.OrdinalIgnoreCase)
				.Select(group => group.First())
				.OrderBy(purpose => purpose.DisplayName, StringComparer.CurrentCultureIgnoreCase)
				.ToList();
		}

		/// <summary>
		/// A blank purpose code means no filter, so even a null item passes.
		/// </summary>
		public bool IsPurposeMatching(MaterialSearchItem item, string purposeCode)
		{
			if (string.IsNullOrWhiteSpace(purposeCode))
			{
				return true;
			}

			if (item == null || !item.IsWeb || item.WebMaterial.Purposes == null)
			{
				return false;
			}

			string code = purposeCode.Trim();
			return item.WebMaterial.Purposes.Any(purpose =>
				purpose != null && string.Equals((purpose.Code ?? "").Trim(), code, StringComparison.OrdinalIgnoreCase));
		}

		public MaterialLibraryMutationResult EnsureLibraryMaterial(SldWorks application, MaterialSearchItem item)
		{
			if (item == null || item.Material == null)
			{
				return MaterialLibraryMutationResult.Failure("[MATSEARCH-001] Select a material first.");
			}

			// A local entry is already in its library, so it is returned as a success with both
			// flags false and no message.
			return item.IsWeb
				? new SolidWorksMaterialImportService(libraryService)
					.Import(application, item.WebMaterial, item.WebStandard, item.WebState == null ? null : item.WebState.ConditionKey)
				: MaterialLibraryMutationResult.Success(item.Library, item.Material, false, false, "");
		}
	}
}
