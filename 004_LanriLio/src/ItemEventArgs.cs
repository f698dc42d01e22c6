/*
 * Carries four strings about an item to event handlers, fixed at construction by private setters.
 */
using System;


internal class ItemEventArgs : EventArgs
{
    public string Path { get; private set; }

    public string Name { get; private set; }

    public string Kind { get; private set; }

    public string Message { get; private set; }



    /// <summary>
    /// Arguments come in the order kind, name, path, message, unlike the property order.
    /// </summary>
    internal ItemEventArgs(string kind, string name, string path, string message)
    {
        this.Kind = kind;
        this.Name = name;
        this.Path = path;
        this.Message = message;
    }

}
