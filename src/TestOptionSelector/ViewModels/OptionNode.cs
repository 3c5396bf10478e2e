/*
 * Models a tri-state checkbox tree built from a pack's mod categories. Setting a node to true or
 * false pushes that value down to every descendant, and then each ancestor recomputes its own
 * state from its children. A node is true when all children are true, false when none are true and
 * none are mixed, and null otherwise. FromModCategory builds the tree bottom-up from categories
 * and their elements, marking elements found in a preselection. GetSelectedElements then walks the
 * tree to collect the groups of fully selected nodes.
 */
using Solnodor.BririnexPack.ZenteRex.PackInfo;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace TestOptionSelector.ViewModels
{
    public class OptionNode : ObservableObject
    {
        private bool? isSelected = false;
        /// <summary>
        /// Set while this node pushes a value to its children, so the parent recomputation each
        /// child triggers cannot push back down into this node again.
        /// </summary>
        private bool isUpdating;

        public ObservableCollection<OptionNode> SubNodes { get; set; }
        public OptionNode Parent { get; set; }
        public string Title { get; }
        public ElementGroup ElementGroup { get; set; }
        public bool? IsSelected
        {
            get => isSelected;
            set
            {
                SetProperty(ref isSelected, value);
                // A null (mixed) state is derived from the children, so only a definite value is
                // pushed down.
                if (isSelected.HasValue)
                {
                    UpdateSubNodes(isSelected.Value);
                }
                Parent?.CheckSubNodes();
            }
        }

        public void UpdateSubNodes(bool isChecked)
        {
            if (isUpdating) return;
            isUpdating = true;

            if (isChecked && SubNodes != null)
            {
                foreach (var child in SubNodes)
                {
                    child.IsSelected = true;
                }
            }
            else if (!isChecked && SubNodes != null)
            {
                foreach (var child in SubNodes)
                {
                    child.IsSelected = false;
                }
            }

            isUpdating = false;
        }
        public void CheckSubNodes()
        {
            if (SubNodes != null)
            {
                int countSelected = SubNodes.Count(s => s.IsSelected == true);
                bool hasNull = SubNodes.Any(s => s.IsSelected == null);

                // An empty SubNodes collection also lands here, since 0 equals 0, giving true.
                // Example: three children with two true and one false fall to the else branch and
                // give null.
                if (countSelected == SubNodes.Count)
                {
                    IsSelected = true;
                }
                else if (countSelected == 0 && !hasNull)
                {
                    IsSelected = false;
                }
                else
                {
                    IsSelected = null;
                }
            }
        }

        public IEnumerable<ElementGroup> GetSelectedElements()
        {
            var selectedElements = new List<ElementGroup>();
            // A mixed node adds no group of its own and contributes only through its children.
            if (ElementGroup != null && IsSelected == true)
            {
                selectedElements.Add(ElementGroup);
            }
            if (SubNodes != null)
            {
                foreach (var subNode in SubNodes)
                {
                    selectedElements.AddRange(subNode.GetSelectedElements());
                }
            }
            return selectedElements;
        }

        public OptionNode(string title, ElementGroup? elementGroup, bool? isSelected, OptionNode parent = null)
        {
            Title = title;
            ElementGroup = elementGroup;
            // Parent and SubNodes are still null here, so the setter neither pushes down nor
            // notifies upward.
            IsSelected = isSelected;
        }
        private OptionNode(string title, ElementGroup? elementGroup, ObservableCollection<OptionNode> subNodes, OptionNode parent = null)
        {
            Title = title;
            ElementGroup = elementGroup;
            if (subNodes != null)
            {
                // Each child is rebuilt with this node as parent, and its selection is written to
                // the field directly so the copy triggers no propagation while the tree is being
                // assembled.
                SubNodes = new ObservableCollection<OptionNode>(subNodes
                    .Select(s => new OptionNode(s.Title, s.ElementGroup, s.SubNodes, this) { isSelected = s.IsSelected}));
            }
            Parent = parent;
        }
        public static OptionNode FromModCategory(PackInfo.ModCategory category, OptionNode parent = null, IEnumerable<ElementGroup> preSelectedElements = null)
        {
            var node = new OptionNode(category.Lib, null, new ObservableCollection<OptionNode>((category.Elements ?? []).Select(e =>
            {
                bool isSelected = preSelectedElements != null && preSelectedElements.ToList().Contains(e);
                return new OptionNode(e.Name, e, isSelected);
            })), parent);

            if (category.SubCategories != null)
            {
                foreach (var subCategory in category.SubCategories)
                {
                    // Each subcategory is built with this node as its parent, so the subcategory's
                    // own state change notifies this node.
                    node.SubNodes?.Add(FromModCategory(subCategory, node, preSelectedElements));
                }
            }
            // This node is added to its parent's SubNodes only after this returns.
            node.CheckSubNodes();
            return node;
        }
    }
}
