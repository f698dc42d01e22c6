/*
 * Pairs an arbitrary style object with the name shown for it; ToString returns that name.
 */
using System;
using Talratix.Model;


namespace Talratix.ViewModel.AppInterface
{
    public class StyleHolder
    {
        public Object Style;
        public string DisplayName;

        public override string ToString() {
            return DisplayName;
        }
    }
}
