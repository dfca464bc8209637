/*
 * Backs the text block editor view. It keeps the selected tenant's text block categories in
 * memory, optionally filtered by a regular expression, together with the root categories and the
 * groups linked to the current category. Parent and child lookups follow ParentId links, where 0
 * marks a root. Saving and deleting go through ConfigurationService and finish by reloading
 * without a filter. A tenant change clears the current category and item before the view updates.
 */
using System;
using System.Collections.Generic;
using Ninject.Core;
using Ninject.Extensions.MessageBroker;
using Ninject.Framework.WinForms;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;
using System.Text.RegularExpressions;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public class TextBlockPresenter : PresenterBase<ITextBlockView>, ITextBlockPresenter
    {
        /// <summary>
        /// Categories whose ParentId is 0, taken from categories and sorted by name.
        /// </summary>
        private List<TextBlockCategory> rootCategories;

        /// <summary>
        /// The last loaded and filtered categories of the selected tenant; child lookups and
        /// deletion by selection search only this list.
        /// </summary>
        private List<TextBlockCategory> categories;

        private List<IGroup> groups;

        [Inject]
        public IConfigurationService ConfigurationService { get; set; }

        [Inject]
        public ITenantRepository TenantRepository { get; set; }

        [Inject]
        public IGroupRepository GroupRepository { get; set; }

        public TextBlockCategory CurrentTextBlockCategory { get; set; }

        public TextBlockItem CurrentTextBlockItem { get; set; }

        public IEnumerable<TextBlockCategory> RootCategories { get { return rootCategories; } }

        public IEnumerable<TextBlockCategory> Categories { get { return categories; } }

        public IEnumerable<TextBlockCategoryGroup> CategoryGroups { get; set; }

        public IEnumerable<IGroup> Groups {  get { return groups; } }

        public IEnumerable<TextBlockItem> GetTextBlockItemsByCategoryId(int categoryId)
        {
            return ConfigurationService.GetTextBlockItemsByCategoryId(categoryId);
        }

        public IEnumerable<TextBlockCategory> GetChildCategories(int categoryId)
        {
            // Returns direct children only, so a category hidden by the current filter is not
            // returned.
            return categories.FindAll(r => r.ParentId.Equals(categoryId));
        }

        public bool ExistChildCategory(int categoryId)
        {
            return categories.FindAll(r => r.ParentId.Equals(categoryId)).Count > 0;
        }

        [Subscribe("Tenant.Changed", Thread = DeliveryThread.GuiThread)]
        public void OnTenantChanged(object sender, EventArgs e)
        {
            CurrentTextBlockCategory = null;
            CurrentTextBlockItem = null;
            View.UpdateAll();
        }

        [Subscribe("Group.Changed", Thread = DeliveryThread.GuiThread)]
        public void OnGroupChanged(object sender, EventArgs e)
        {
            ReloadGroups("");
        }

        public void ReloadCategories(string filter)
        {
            // Order matters: the roots are derived from the list loaded just before, and the
            // category groups depend on CurrentTextBlockCategory.
            LoadCategories(filter);
            LoadRootCategories();
            GetCategoryGroups();
        }

        private void LoadCategories(string filter)
        {
            // The pattern is built before the loaded categories are replaced, so a malformed one
            // throws and leaves them as they were.
            Regex pattern = filter != "" ? new Regex(filter, RegexOptions.IgnoreCase) : null;
            categories = new List<TextBlockCategory>();
            // A null result from the service leaves the list empty and unsorted.
            IEnumerable<TextBlockCategory> listCategories = ConfigurationService.GetTextBlockCategories(TenantRepository.SelectedTenantId);
            if (listCategories != null)
            {
                if (filter == "")
                {
                    categories.AddRange(listCategories);
                }
                else
                {
                    foreach (TextBlockCategory category in listCategories)
                    {
                        // The filter is a case-insensitive regular expression tried on both name
                        // and description, so "inv" matches a category named "Invoices".
                        if (pattern.Match(category.Name).Success || pattern.Match(category.Description).Success)
                        {
                            // Checked by Id, because the category may already have been added as
                            // the parent of an earlier match.
                            if (categories.FindAll(p => p.Id.Equals(category.Id)).Count <= 0)
                            {
                                categories.Add(category);
                            }
                            // Add all fathers of the matching category
                            if (category.ParentId > 0)
                            {
                                // Ancestors come from the unfiltered list. For a match with
                                // ParentId 5, where category 5 has ParentId 2, both 5 and 2 are
                                // added, so the match still connects to a root.
                                List<TextBlockCategory> parentCategories = GetAllParentCategories(listCategories, category.ParentId);
                                foreach (TextBlockCategory parentCategory in parentCategories)
                                {
                                    if (categories.FindAll(p => p.Id.Equals(parentCategory.Id)).Count <= 0)
                                    {
                                        categories.Add(parentCategory);
                                    }
                                }
                            }
                        }
                    }
                }
                // Sort the list of categories
                categories.Sort((x, y) => x.Name.CompareTo(y.Name));
            }
        }

        private void LoadRootCategories()
        {
            rootCategories = new List<TextBlockCategory>();
            // Taken from the filtered list, so with a filter only roots that match, or that have a
            // matching descendant, appear.
            rootCategories = categories.FindAll(r => r.ParentId.Equals(0));
            // Sort the root categories
            rootCategories.Sort((x, y) => x.Name.CompareTo(y.Name));
        }

        private void DeleteTextBlock(TextBlockItem textBlockItem)
        {
            ConfigurationService.DeleteTextBlockItem(textBlockItem);
        }

        /// <summary>
        /// Collects the category with Id parentId and every ancestor above it from allCategories.
        /// categoriesFound grows while it is iterated, so each appended parent is visited on a
        /// later pass. The chain stops at ParentId 0 or at a parent that is not in the list, and
        /// results with the same Id are added once.
        /// </summary>
        private static List<TextBlockCategory> GetAllParentCategories(IEnumerable<TextBlockCategory> allCategories, int parentId)
        {
            List<TextBlockCategory> filteredCategories = new List<TextBlockCategory>(allCategories);
            List<TextBlockCategory> parentCategories = new List<TextBlockCategory>();

            List<TextBlockCategory> parents = filteredCategories.FindAll(r => r.Id.Equals(parentId));
            List<TextBlockCategory> categoriesFound = new List<TextBlockCategory>(parents);

            for (int i = 0; i < categoriesFound.Count; i++)
            {
                TextBlockCategory parentCategory = categoriesFound[i];
                // Has father?
                if (parentCategory.ParentId > 0)
                {
                    var tempParents = filteredCategories.FindAll(r => r.Id.Equals(parentCategory.ParentId));
                    categoriesFound.AddRange(tempParents);
                }
                // Add father
                if (parentCategories.FindAll(p => p.Id.Equals(parentCategory.Id)).Count <= 0)
                {
                    parentCategories.Add(parentCategory);
                }
            }

            return parentCategories;
        }

        /// <summary>
        /// Returns a list of all categories below given category
        /// </summary>
        /// <param name="categoryId"></param>
        /// <returns></returns>
        private List<TextBlockCategory> GetAllChildCategories(int categoryId)
        {
            // Walks breadth-first by appending each visited category's children to categoriesFound
            // during the loop. For the chain 1 → 4 → 9, asking for 1 yields 4 and then 9.
            List<TextBlockCategory> childCategories = new List<TextBlockCategory>();
            IEnumerable<TextBlockCategory> childs = GetChildCategories(categoryId);
            List<TextBlockCategory> categoriesFound = new List<TextBlockCategory>(childs);

            for (int i = 0; i < categoriesFound.Count; i++)
            {
                TextBlockCategory childCategory = categoriesFound[i];
                if (ExistChildCategory(childCategory.Id))
                {
                    var children = GetChildCategories(childCategory.Id);
                    categoriesFound.AddRange(children);
                }
                // Add child
                if (childCategories.FindAll(c => c.Id.Equals(childCategory.Id)).Count <= 0)
                {
                    childCategories.Add(childCategory);
                }
            }

            return childCategories;
        }

        /// <summary>
        /// Looks only at strict descendants in the loaded list, so a descendant hidden by the
        /// current filter counts as not a child.
        /// </summary>
        public bool IsChildCategory(int categoryId, int categoryIdToCheck)
        {
            List<TextBlockCategory> allChildCategories = GetAllChildCategories(categoryId);
            foreach (TextBlockCategory c in allChildCategories)
            {
                if (c.Id.Equals(categoryIdToCheck))
                {
                    return true;
                }
            }
            return false;
        }

        public void DeleteCategory()
        {
            // A category with Id 0 or less was never saved, so nothing is deleted. The selection
            // moves to its parent in the loaded list, or to null if that parent is not there.
            if (CurrentTextBlockCategory.Id <= 0)
            {
                CurrentTextBlockCategory = categories.Find(c => c.Id.Equals(CurrentTextBlockCategory.ParentId));
            }
            else
            {
                // Reloads without a filter so that descendants hidden by a filter are also found
                // and deleted.
                LoadCategories("");
                List<TextBlockCategory> childCategories = GetAllChildCategories(CurrentTextBlockCategory.Id);
                // If the category has child categories, delete them too
                foreach (TextBlockCategory c in childCategories)
                {
                    // Delete all the text blocks from the child category
                    IEnumerable<TextBlockItem> textBlocks = GetTextBlockItemsByCategoryId(c.Id);
                    foreach (TextBlockItem t in textBlocks)
                    {
                        DeleteTextBlock(t);
                    }
                    // Each descendant loses its text blocks before the descendant itself is
                    // deleted, working from the nearest level down.
                    ConfigurationService.DeleteTextBlockCategory(c);
                }
                // Delete all the text blocks from father category
                IEnumerable<TextBlockItem> baseTextBlocks = GetTextBlockItemsByCategoryId(CurrentTextBlockCategory.Id);
                foreach (TextBlockItem b in baseTextBlocks)
                {
                    DeleteTextBlock(b);
                }

                // The category itself is deleted last, after all its descendants and its own text
                // blocks.
                ConfigurationService.DeleteTextBlockCategory(CurrentTextBlockCategory);
                ReloadCategories("");
            }
        }

        public void SaveCategory()
        {
            ConfigurationService.SaveTextBlockCategory(CurrentTextBlockCategory);
            // Groups are written after the category is saved, and they are stored only if the
            // category now has an Id above 0.
            SetCategoryGroups(CategoryGroups);
            ReloadCategories("");
        }

        public TextBlockCategory CreateCategory(int parentId)
        {
            // Only builds the object; nothing is stored until SaveCategory. Its Id stays at the
            // default, which DeleteCategory and SetCategoryGroups treat as unsaved.
            TextBlockCategory newCategory = new TextBlockCategory
            {
                TenantId = TenantRepository.SelectedTenantId,
                Name = "Name",
                Description = string.Empty,
                ParentId = parentId
            };
            return newCategory;
        }

        public void ReloadGroups(string filter)
        {
            groups = new List<IGroup>();
            groups.AddRange(GroupRepository.Find(filter));
        }

        public void GetCategoryGroups()
        {
            // Starts empty, so when there is no current category, or it is unsaved, there are no
            // groups.
            CategoryGroups = new List<TextBlockCategoryGroup>();

            if (CurrentTextBlockCategory != null && CurrentTextBlockCategory.Id > 0)
            {
                CategoryGroups = ConfigurationService.GetTextBlockCategoryGroupsByCategoryId(CurrentTextBlockCategory.Id);
            }
        }

        public void SetCategoryGroups(IEnumerable<TextBlockCategoryGroup> groupList)
        {
            CategoryGroups = groupList;

            // For an unsaved category the list is kept in memory only.
            if (CurrentTextBlockCategory.Id <= 0)
            {
                return;
            }

            // New links receive the current category's Id, while links that already have an Id
            // keep it.
            foreach (TextBlockCategoryGroup group in CategoryGroups)
            {
                if (group.CategoryId <= 0)
                {
                    group.CategoryId = CurrentTextBlockCategory.Id;
                }
            }

            if (CurrentTextBlockCategory != null)
            {
                ConfigurationService.SetTextBlockCategoryGroupsByCategoryId(CurrentTextBlockCategory.Id, CategoryGroups);
            }

        }

    }
}
