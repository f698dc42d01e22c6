/*
 * Checks the name of one node under edit against the other nodes' names and keeps every node's
 * validity flags in step. The constructor files all nodes by trimmed name. Validate, exposed as
 * NameValidator, moves the edited node to its new name's group, runs the supplied check on it,
 * then marks every shared name as a duplicate and rechecks nodes whose names are unique.
 * Normalize, exposed as NameNormalizer, rewrites the edited node's name in place.
 */
using System;
using System.Collections.Generic;

namespace Talratix
{
    internal class DdeNameValidator
    {
        /// <summary>
        /// When set, the next Validate runs even if the trimmed name is unchanged; Validate clears
        /// it once past its early returns.
        /// </summary>
        public bool ForceValidate;

        /// <summary>
        /// Built once from the nodes and the edited node's starting name and never refreshed.
        /// </summary>
        private HashSet<string> existingNames;
        /// <summary>
        /// Trimmed name to every node carrying it; a list longer than one means a duplicate.
        /// </summary>
        private Dictionary<string, List<IDdeNamedItem>> nameMap;
        private IDdeNamedItem editedNode;
        /// <summary>
        /// Key under which the edited node is currently filed in nameMap; UpdateNameMap needs it to
        /// find the old entry.
        /// </summary>
        private string previousToken;
        private readonly DdeNameValidatorFn nameValidatorFn;

        public Action<string> NameValidator
        {
            get
            {
                return Validate;
            }
        }

        public Func<string, int> NameNormalizer
        {
            get
            {
                return Normalize;
            }
        }

        public DdeNameValidator(IEnumerable<IDdeNamedItem> nodes, IDdeNamedItem editedNode, DdeNameValidatorFn nameValidator)
        {
            this.editedNode = editedNode;
            nameValidatorFn = nameValidator;
            previousToken = editedNode.Name.Trim();
            existingNames = DdeUtil.CollectTakenNames(nodes, editedNode.Name);
            nameMap = CreateNameMap(nodes);
        }

        /// <summary>
        /// Groups by trimmed name, so "A" and " A " share one list.
        /// </summary>
        private Dictionary<string, List<IDdeNamedItem>> CreateNameMap(IEnumerable<IDdeNamedItem> nodes)
        {
            Dictionary<string, List<IDdeNamedItem>> map = new Dictionary<string, List<IDdeNamedItem>>();
            foreach (IDdeNamedItem node in nodes)
            {
                string s = node.Name.Trim();
                if (map.ContainsKey(s))
                {
                    map[s].Add(node);
                }
                else
                {
                    map[s] = new List<IDdeNamedItem> { node };
                }
            }
            return map;
        }

        /// <summary>
        /// oldName must be a key or the indexer throws KeyNotFoundException. A list of one is taken
        /// to hold only editedNode and the key is dropped, so no empty lists remain. When oldName
        /// equals newName, as on a forced run, the node is removed and re-added, leaving the
        /// grouping as it was.
        /// </summary>
        private void UpdateNameMap(string oldName, string newName)
        {
            List<IDdeNamedItem> nodeList = nameMap[oldName];
            if (nodeList.Count == 1)
            {
                nameMap.Remove(oldName);
            }
            else
            {
                nodeList.Remove(editedNode);
            }

            if (nameMap.ContainsKey(newName))
            {
                nameMap[newName].Add(editedNode);
            }
            else
            {
                nameMap[newName] = new List<IDdeNamedItem> { editedNode };
            }
        }

        public void Validate(string rawToken)
        {
            // Acts only on the edited node's current name; any other token is ignored.
            if (rawToken == null || rawToken != editedNode.Name)
            {
                return;
            }
            string trimmedToken = rawToken?.Trim() ?? "";
            // The comparison is trimmed, so going from "ab" to "ab " does nothing unless
            // ForceValidate is set.
            if (previousToken == trimmedToken && !ForceValidate)
            {
                return;
            }

            ForceValidate = false;
            UpdateNameMap(previousToken, trimmedToken);
            previousToken = trimmedToken;
            // The check returns null for a valid name, otherwise the error text.
            string errorMessage = nameValidatorFn(trimmedToken, existingNames);
            if (errorMessage != null)
            {
                editedNode.IsNameValid = false;
                editedNode.NameErrorText = errorMessage;
            }
            else
            {
                editedNode.IsNameValid = true;
                editedNode.NameErrorText = null;
            }

            // Runs after the edited node's own result, so a shared name overwrites that result
            // with the uniqueness error.
            DetermineOtherNodeNameValidity(editedNode);
        }

        /// <summary>
        /// Visits every group, so a node whose duplicate was just renamed away is rechecked and can
        /// become valid again.
        /// </summary>
        private void DetermineOtherNodeNameValidity(IDdeNamedItem editedNode)
        {
            foreach (var pair in nameMap)
            {
                if (pair.Value.Count > 1)
                {
                    foreach (var node in pair.Value)
                    {
                        node.MarkNameDuplicate();
                    }
                }
                else
                {
                    var node = pair.Value[0];
                    if (node != editedNode)
                    {
                        // Checked with null instead of a taken-names set; for these nodes,
                        // uniqueness comes only from group size.
                        string errorMessage = nameValidatorFn(node.Name.Trim(), null);
                        pair.Value[0].IsNameValid = string.IsNullOrEmpty(errorMessage);
                        pair.Value[0].NameErrorText = errorMessage;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the number of characters removed, e.g. 7 in and 5 out gives 2; null or empty
        /// returns 0 and leaves the node alone. Every other call overwrites Name, even with an
        /// equal value.
        /// </summary>
        private int Normalize(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return 0;
            }
            string normalized = Talratix.Validation.NormalizeWhitespace(name);
            if (normalized != name)
            {
                editedNode.NameHasBeenNormalized = true;
            }

            editedNode.Name = normalized;
            return name.Length - normalized.Length;
        }
    }
}
