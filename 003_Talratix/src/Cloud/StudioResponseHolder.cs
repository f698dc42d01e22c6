/*
 * Immutable pair of a studio response and a flag telling whether the operation must be retried
 * with force.
 */
using Talratix.Model;

namespace Talratix.Cloud
{
    class StudioResponseHolder
    {
        public StudioResponse Data { get; }
        public bool ForceRequired { get; }

        public StudioResponseHolder(StudioResponse data, bool forceRequired)
        {
            Data = data;
            ForceRequired = forceRequired;
        }
    }
}
