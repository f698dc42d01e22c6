/*
 * Carries an error of any type as an untyped object.
 */
using System;

namespace Talratix
{
    class ErrorEventArgs
    {
        public Object Error;
    }
}
