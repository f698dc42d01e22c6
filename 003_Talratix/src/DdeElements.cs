/*
 * Keeps the ordered list of element leaves under one object node and reports whether that list is
 * usable: it must be non-empty and every leaf must be valid. FromJson builds leaves through the
 * DdeContext from a JSON object keyed by element name and sorts them. ToJson writes them back in
 * their current list order after renumbering SortOrder. Adding or removing a leaf runs the
 * emptiness check again, which notifies the parent only when validity flips.
 */
using System;

using System.Collections.Generic;
using System.Collections.ObjectModel;

using Newtonsoft.Json.Linq;

using Talratix.Model;

namespace Talratix
{
    class DdeElements : BaseObservable
    {
        string errorText;
        public bool IsValid
        {
            get { return AreElementsValid; }
        }

        ObservableCollection<DdeNodeLeaf> elements = new ObservableCollection<DdeNodeLeaf>();
        public ObservableCollection<DdeNodeLeaf> Elements
        {
            get
            {
                return elements;
            }
        }

        public bool HasElements
        {
            get
            {
                return Elements.Count > 0;
            }
        }

        public int Count
        {
            get
            {
                return Elements.Count;
            }
        }

        /// <summary>
        /// An empty list is invalid even though no leaf fails; otherwise one invalid leaf makes the
        /// whole set invalid.
        /// </summary>
        public bool AreElementsValid
        {
            get
            {
                if (Elements.Count == 0) return false;

                foreach (var elem in Elements)
                {
                    if (!elem.IsValid) return false;
                }

                return true;
            }
        }

        public string ErrorText
        {
            get { return errorText; }
            set
            {
                errorText = value;
                OnPropertyChanged("ErrorText");
            }
        }

        IValidatedParent parent;

        public DdeElements(IValidatedParent parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// Leaves are built into a temporary list and sorted with AscendingSorter before the
        /// observable collection is cleared and refilled, so the collection holds them in sorted
        /// order. Each property name becomes the leaf's name, and its value must be a JSON object.
        /// </summary>
        public void FromJson(string parentId, JObject elements, DdeContext context, DdeCreationFlags flags)
        {
            var list = new List<DdeNodeLeaf>();

            foreach (var kvp in elements)
            {
                var leaf = context.CreateNodeChild(parentId, NodeLeafTarget.ObjectElement, flags);
                leaf.FromJson(kvp.Key, (JObject)kvp.Value);
                list.Add(leaf);
            }

            list.Sort(new AscendingSorter());

            Elements.Clear();

            foreach (var leaf in list)
            {
                Elements.Add(leaf);
            }

            DetermineElementValidity();
        }

        public JObject ToJson()
        {
            // Make sure to update the sortorder integers
            //
            for (int i = 0; i < Elements.Count; i++)
            {
                Elements[i].SortOrder = i;
            }

            // Write out the object
            //
            var elements = new JObject();

            foreach (var elem in Elements)
            {
                // Keys are element names, so if two elements share a name only the later one
                // appears in the output.
                elements[elem.Name] = elem.ToJson();
            }

            return elements;
        }

        public void Clear()
        {
            Elements.Clear();
        }

        public void AddChildIds(List<string> list)
        {
            foreach (var elem in Elements)
            {
                list.Add(elem.Id);
            }
        }

        /// <summary>
        /// The validator checks a leaf's name against the other entries in this list using
        /// Validation.ValidateName.
        /// </summary>
        public DdeNameValidator ElementNameValidator(DdeNodeLeaf elem)
        {
            return new DdeNameValidator(Elements, elem, Validation.ValidateName);
        }

        public DdeNodeLeaf FindElementByName(string name)
        {
            foreach (var elem in Elements)
            {
                if (elem.Name == name)
                    return elem;
            }

            return null;
        }

        int FindElementIndex(string id)
        {
            int i = 0;

            foreach (var elem in Elements)
            {
                if (elem.Id == id)
                    return i;

                i++;
            }

            return -1;
        }

        public void Add(DdeNodeLeaf model)
        {
            Elements.Add(model);
            DetermineElementValidity();
        }

        public void Remove(DdeNodeLeaf leaf)
        {
            Elements.Remove(leaf);
            DetermineElementValidity();
        }

        /// <summary>
        /// Builds the list of names already in use, which Util.UniqueToken receives together with
        /// the base token "name".
        /// </summary>
        public string GetFreeElemName()
        {
            var names = new List<string>();

            foreach (var elem in Elements)
            {
                names.Add(elem.Name);
            }

            return Util.UniqueToken(names, "name", "");
        }

        public void SetAsConfigLeaf()
        {
            foreach (var elem in Elements)
            {
                elem.SetAsConfigLeaf();
            }
        }

        public void ClearAsConfigLeaf()
        {
            foreach (var elem in Elements)
            {
                elem.ClearAsConfigLeaf();
            }
        }

        /// <summary>
        /// oldState records whether validity flips. With no elements it is true only if ErrorText
        /// was empty before (valid to invalid); with elements, only if an error was showing
        /// (invalid to valid). Only a flip raises IsValid and calls parent.ChildValidityChanged,
        /// while AreElementsValid is raised every time.
        /// </summary>
        public void DetermineElementValidity()
        {
            bool oldState = false;

            if (Elements.Count == 0)
            {
                oldState = String.IsNullOrEmpty(ErrorText);
                ErrorText = I18N.String(I18N.DdeValidationThereMustBeAtLeastOneElement);
                OnPropertyChanged("AreElementsValid");
            }
            else
            {
                oldState = !String.IsNullOrEmpty(ErrorText);
                ErrorText = "";
                OnPropertyChanged("AreElementsValid");
            }

            if (oldState)
            {
                OnPropertyChanged("IsValid");
                parent.ChildValidityChanged();
            }
        }

        /// <summary>
        /// Collapses every leaf, then gives the toggled leaf the opposite of its earlier state, so
        /// at most one stays open. For example, a leaf that was expanded ends collapsed along with
        /// the rest.
        /// </summary>
        public void Toggle(DdeNodeLeaf leaf)
        {
            bool wasExpanded = !leaf.IsExpanded;

            foreach (var elem in Elements)
            {
                elem.IsExpanded = false;
            }

            leaf.IsExpanded = wasExpanded;
        }
    }
}
