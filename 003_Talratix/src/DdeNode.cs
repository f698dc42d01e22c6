/*
 * Base for tree nodes whose kind (service, leaf, leaf child) is read from the Id through
 * DdeIdFactory, with an optional ParentId link. It holds the name state that DdeNameValidator
 * reads and writes. Each name property setter raises a change notification, and setting
 * IsNameValid also calls the subclass's ValidityChanged hook.
 */
using System;
using System.Collections.Generic;
using Talratix.Model;

namespace Talratix
{
    internal abstract class DdeNode : BaseObservable, ISortable, IDdeNamedItem
    {
        /// <summary>
        /// Fixed at construction; IsService, IsLeaf and IsLeafChild derive from it, so a node's
        /// kind cannot change.
        /// </summary>
        public readonly String Id;

        public bool IsService
        {
            get
            {
                return DdeIdFactory.GetNodeType(Id) == DdeNodeType.Service;
            }
        }

        public bool IsLeaf
        {
            get
            {
                return DdeIdFactory.GetNodeType(Id) == DdeNodeType.Leaf;
            }
        }

        public bool IsLeafChild
        {
            get
            {
                return DdeIdFactory.GetNodeType(Id) == DdeNodeType.LeafChild;
            }
        }

        public String ParentId
        {
            get;
            set;
        }

        public bool HasParent
        {
            get
            {
                // A node built with the one-argument constructor has no parent until ParentId is
                // assigned.
                return ParentId != null;
            }
        }

        public abstract bool HasChildren
        {
            get;
        }

        public abstract bool Advanced
        {
            get;
            set;
        }

        private String name = "";
        private bool isNameValid = true;
        private bool nameHasBeenNormalized;
        private string nameErrorText;

        public String Name
        {
            get
            {
                return name;
            }
            set
            {
                // There is no equality check, so assigning the same value still raises the
                // notification.
                name = value;
                OnPropertyChanged("Name");
            }
        }

        public bool IsNameValid
        {
            get
            {
                return isNameValid;
            }
            set
            {
                isNameValid = value;
                OnPropertyChanged("IsNameValid");
                // Called with propagate left at true, after the notification, on every assignment,
                // including one that keeps the old value.
                ValidityChanged();
            }
        }

        public bool NameHasBeenNormalized
        {
            get
            {
                return nameHasBeenNormalized;
            }
            set
            {
                nameHasBeenNormalized = value;
                OnPropertyChanged("NameHasBeenNormalized");
            }
        }

        public String NameErrorText
        {
            get
            {
                return nameErrorText;
            }
            set
            {
                nameErrorText = value;
                OnPropertyChanged("NameErrorText");
            }
        }

        public long SortOrder
        {
            get;
            set;
        }

        public DdeNode(String id)
        {
            Id = id;
        }

        public DdeNode(String id, String parentId)
        {
            Id = id;
            ParentId = parentId;
        }

        public abstract List<String> GetChildIds();

        protected abstract void ValidityChanged(bool propagate = true);

        /// <summary>
        /// Validity is set before the message, so ValidityChanged runs while the old error text is
        /// still in place.
        /// </summary>
        public void MarkNameDuplicate()
        {
            IsNameValid = false;
            NameErrorText = I18N.String(I18N.DdeValidationNameMustBeUnique);
        }
    }
}
