/*
 * Merges elements that share a name within one level of a hierarchy, then repeats the merge level
 * by level below them. For each name the element with the highest Id survives and the others are
 * deleted through the loader. Children of the deleted elements whose names the survivor lacks are
 * saved under the survivor. numDeleted accumulates across the recursion as deletions minus
 * re-saved children. PrintElements writes the hierarchy as an indented text tree, and both methods
 * sort the list they are given in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Zennonix.EnterpriseInsight.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.EnterpriseInsight
{
    class HierarchyCleanup
    {
        public static void CleanupElements(List<Element> elements, HierarchyLoader loader, ref int numDeleted)
        {
            // Maps each name to every element with that name on this level.
            Dictionary<string, List<Element>> siblingDict = new Dictionary<string, List<Element>>();
            // Maps each name to the children of all same-named elements, deduplicated by child
            // name. Because elements are sorted by Id, the child kept for a name is the one under
            // the lowest parent Id.
            Dictionary<string, List<Element>> childsDict = new Dictionary<string, List<Element>>();

            // Sorting by ascending Id decides which duplicate child childsDict keeps.
            elements.Sort((Element a, Element b) => { return a.Id - b.Id; });

            foreach (Element parent in elements)
            {
                if (siblingDict.ContainsKey(parent.Name) == false)
                    siblingDict.Add(parent.Name, new List<Element>());

                siblingDict[parent.Name].Add(parent);

                if (childsDict.ContainsKey(parent.Name) == false)
                    childsDict.Add(parent.Name, new List<Element>());

                List<Element> children = loader.GetElements(parent.Id).ToList();
                foreach (Element child in children)
                    if (childsDict[parent.Name].Find(e => e.Name == child.Name) == null)
                        childsDict[parent.Name].Add(child);
            }

            foreach (KeyValuePair<string, List<Element>> pair in siblingDict)
            {
                if (pair.Value.Count > 1)
                {
                    // Example: elements A(1), A(3) and B(2) give the group A:[1,3]. Element 1 is
                    // deleted, numDeleted rises by one, and A(3) survives.
                    int maxId = pair.Value.Max(e => e.Id);
                    foreach (Element element in pair.Value.Where(e => e.Id != maxId))
                    {
                        loader.DeleteElement(element);
                        numDeleted++;
                    }

                    // Leaves only the survivor in the group, so the recursion below visits it
                    // alone.
                    pair.Value.RemoveAll(e => e.Id != maxId);

                    // adjust foreign keys
                    List<Element> survivorChildren = loader.GetElements(maxId).ToList();
                    // childsDict also holds the survivor's own children, which match by name in
                    // survivorChildren and are skipped. Continuing the example, if A(1) had child
                    // X and A(3) had child Y, X is moved under 3 and Y is left alone.
                    foreach (Element element in childsDict[pair.Key])
                    {
                        if (survivorChildren.Find(e => e.Name == element.Name) == null)
                        {
                            element.ParentId = maxId;
                            // Id is cleared to 0 before SaveElement stores the child with its new
                            // ParentId.
                            element.Id = 0;
                            loader.SaveElement(element);
                            // Each moved child cancels one counted deletion, so in the example
                            // numDeleted ends at 0.
                            numDeleted--;
                        }
                    }
                }
            }

            // Runs only after every merge on this level, so each survivor's children are read
            // after the moved ones have been saved.
            foreach (KeyValuePair<string, List<Element>> pair in siblingDict)
            {
                foreach (Element parent in pair.Value)
                {
                    List<Element> children = loader.GetElements(parent.Id).ToList();
                    CleanupElements(children, loader, ref numDeleted);
                }
            }
        }

        public static void PrintElements(List<Element> elements, HierarchyLoader loader, StringBuilder sb, int depth)
        {
            string tabs = new string('\t', depth);

            // Sorts by name with case-insensitive ordinal comparison, which reorders the caller's
            // list.
            elements.Sort((Element a, Element b) => { return StringComparer.OrdinalIgnoreCase.Compare(a.Name, b.Name); });

            foreach (Element parent in elements)
            {
                // Each line is tabs, then the name, then the Id in parentheses; at depth 2 an
                // element prints as two tabs followed by "A (3)".
                sb.AppendFormat("{0}{1} ({2})", tabs, parent.Name, parent.Id);
                sb.AppendLine();

                List<Element> children = loader.GetElements(parent.Id).ToList();
                PrintElements(children, loader, sb, depth + 1);
            }
        }
    }
}
