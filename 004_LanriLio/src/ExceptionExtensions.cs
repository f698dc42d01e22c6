/*
 * Joins an exception's message with each nested inner exception's message, one per line.
 */
#nullable enable
using System;

static class ExceptionExtensions {
  public static string FullMessage (this Exception ex) => ex.InnerException == null ?
    ex.Message :
    ex.Message + "\n" + ex.InnerException.FullMessage();
}
