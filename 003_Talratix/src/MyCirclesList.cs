/*
 * Holds a list of circle user details, empty at first, and a long UpdatedAt value.
 */
using System.Collections.Generic;
using Talratix.Model;

namespace Talratix
{
    class MyCirclesList
    {
        public List<CircleUserDetail> Circle = new List<CircleUserDetail>();
        public long UpdatedAt;
    }
}
