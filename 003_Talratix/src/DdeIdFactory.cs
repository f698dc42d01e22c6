/*
 * Generates node IDs made of "@", a kind letter, a dot and a counter, and reads the kind back from
 * an ID. Each of the four node kinds has its own counter, so the first service and the first leaf
 * are "@S.0" and "@L.0".
 */
using System;

namespace Talratix
{
    class DdeIdFactory
    {
        public const string SoftPanelPrefix = "@";
        public const char ServicePreFix = 'S';
        public const char LeafPrefix = 'L';
        public const char ChildPrefix = 'C';
        public const char CommandResultPrefix = 'R';

        /// <summary>
        /// Each counter advances only after its ID is formatted, so numbering starts at 0 for every
        /// kind.
        /// </summary>
        long serviceId = 0;
        long leafId = 0;
        long leafChildId = 0;
        long commandResultId = 0;

        public string GenerateId(DdeNodeType  target)
        {
            string id = null;

            string lead = SoftPanelPrefix;

            switch (target)
            {
                case DdeNodeType.Service:
                    id = String.Format("{0}{1}.{2}", lead, ServicePreFix, serviceId);
                    serviceId++;
                    break;

                case DdeNodeType.Leaf:
                    id = String.Format("{0}{1}.{2}", lead, LeafPrefix, leafId);
                    leafId++;
                    break;

                case DdeNodeType.LeafChild:
                    id = String.Format("{0}{1}.{2}", lead, ChildPrefix, leafChildId);
                    leafChildId++;
                    break;

                case DdeNodeType.CommandResult:
                    id = String.Format("{0}{1}.{2}", lead, CommandResultPrefix, commandResultId);
                    commandResultId++;
                    break;

                default:
                    throw new ArgumentException(String.Format("Not a supported DdeBaseObject.Target: {0}", target));
            }

            return id;
        }

        /// <summary>
        /// Sets every counter back to zero, so IDs issued afterwards can repeat earlier ones.
        /// </summary>
        public void Reset()
        {
            serviceId = 0;
            leafId = 0;
            leafChildId = 0;
            commandResultId = 0;
        }

        public static DdeNodeType GetNodeType(string id)
        {
            char kind = id[1];

            if (kind == ServicePreFix)
            {
                return DdeNodeType.Service;
            }
            else if (kind == LeafPrefix)
            {
                return DdeNodeType.Leaf;
            }
            else if (kind == ChildPrefix)
            {
                return DdeNodeType.LeafChild;
            }
            else if (kind == CommandResultPrefix)
            {
                return DdeNodeType.CommandResult;
            }
            else
            {
                throw new ArgumentException("Not a valid ID: " + id);
            }
        }
    }
}
