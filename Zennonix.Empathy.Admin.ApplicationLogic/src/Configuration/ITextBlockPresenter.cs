/*
 * Text block presenter and view. Categories are queried by id through GetChildCategories,
 * ExistChildCategory and IsChildCategory, with RootCategories as a separate sequence. Items are
 * fetched per category id, and a settable current category and item sit beside the reload, save
 * and delete operations. GetCategoryGroups is void, the links are exposed as CategoryGroups, and
 * SetCategoryGroups writes them.
 */
using System.Collections.Generic;

using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface ITextBlockPresenter : Ninject.Framework.WinForms.IPresenter
    {
        IEnumerable<TextBlockCategory> RootCategories { get; }
        IEnumerable<TextBlockCategory> Categories { get; }

        IEnumerable<TextBlockCategoryGroup> CategoryGroups { get; }

        IEnumerable<IGroup> Groups { get; }

        IEnumerable<TextBlockItem> GetTextBlockItemsByCategoryId(int categoryId);
        IEnumerable<TextBlockCategory> GetChildCategories(int categoryId);
        bool ExistChildCategory(int categoryId);
        /// <summary>
        /// Takes two category ids and returns a bool.
        /// </summary>
        bool IsChildCategory(int categoryId, int categoryIdToCheck);

        TextBlockCategory CurrentTextBlockCategory { get; set; }
        TextBlockItem CurrentTextBlockItem { get; set; }

        void ReloadCategories(string filter);
        void DeleteCategory();
        void SaveCategory();
        /// <summary>
        /// Takes the parent category id as an int.
        /// </summary>
        TextBlockCategory CreateCategory(int parentId);

        void ReloadGroups(string filter);

        void GetCategoryGroups();
        void SetCategoryGroups(IEnumerable<TextBlockCategoryGroup> groupList);
    }

    public interface ITextBlockView : Ninject.Framework.WinForms.IView
    {
        void UpdateAll();
    }
}
