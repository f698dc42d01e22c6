using System;

// ReSharper disable once CheckNamespace
namespace Talratix.Droid.Annotations
{
    /// <summary>
    /// Indicates that the value of the marked element could be <c>null</c> sometimes,
    /// so checking for <c>null</c> is required before its usage.
    /// </summary>
    /// <example><code>
    /// [CanBeNull] public object Test() { return null; }
    /// public void UseTest() {
    ///   var p = Test();
    ///   var s = p.ToString(); // Warning: Possible 'System.NullReferenceException'
    /// }
    /// </code></example>
    [AttributeUsage(
        AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
        AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event |
        AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.GenericParameter)]
    internal sealed class CanBeNullAttribute : Attribute { }

    /// <summary>
    /// Indicates that the value of the marked element could never be <c>null</c>.
    /// </summary>
    /// <example><code>
    /// [NotNull] public object Foo() {
    ///   return null; // Warning: Possible 'null' assignment
    /// }
    /// </code></example>
    [AttributeUsage(
        AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
        AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event |
        AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.GenericParameter)]
    internal sealed class NotNullAttribute : Attribute { }

    /// <summary>
    /// Indicates that collection or enumerable value does not contain null elements.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
        AttributeTargets.Delegate | AttributeTargets.Field)]
    internal sealed class ItemNotNullAttribute : Attribute { }

    /// <summary>
    /// Indicates that a collection or enumerable value may contain null elements.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
        AttributeTargets.Delegate | AttributeTargets.Field)]
    internal sealed class ItemCanBeNullAttribute : Attribute { }

    /// <summary>
    /// Indicates that the marked parameter is a message template where placeholders in the form of {0}, {1}, etc.
    /// should be treated as format items even if the string doesn't look like a format string.
    /// </summary>
    /// <example><code>
    /// [StringFormatMethod("message")]
    /// public void LogMessage(string message, params object[] args) { /* do something */ }
    /// public void LogError() { Serilog.Log.Debug("Error action {0} failed"); }</code>
    /// </example>
    // ReSharper disable once IdentifierTypo
    [AttributeUsage(
        AttributeTargets.Constructor | AttributeTargets.Method |
        AttributeTargets.Delegate | AttributeTargets.Property)]
    internal sealed class StringFormatMethodAttribute : Attribute
    {
        /// <summary>
        /// formatParameterName names the parameter that holds the format string.
        /// </summary>
        public StringFormatMethodAttribute([NotNull] string formatParameterName)
        {
            FormatParameterName = formatParameterName;
        }
        [NotNull] public string FormatParameterName { get; private set; }
    }

    /// <summary>
    /// Indicates that the marked parameter, field or property takes one of a limited set of values,
    /// given by the members of the named type.
    /// </summary>
    /// <example>
    /// Usage: <c>[ValueProvider("TypeName")]</c>
    /// </example>
    [AttributeUsage(
        AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    internal sealed class ValueProviderAttribute : Attribute
    {
        /// <summary>
        /// name is the type whose members list the allowed values.
        /// </summary>
        public ValueProviderAttribute([NotNull] string name)
        {
            Name = name;
        }
        [NotNull] public string Name { get; private set; }
    }

    /// <summary>
    /// Indicates that the marked parameter receives the name of one of the parameters of the calling method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    internal sealed class InvokerParameterNameAttribute : Attribute { }

    /// <summary>
    /// Indicates that the marked method or property invokes an event when it is set.
    /// </summary>
    /// <example><code>
    /// public class Foo {
    ///   [NotifyPropertyChangedInvocator]
    ///   protected virtual void NotifyChanged(string propertyName) { ... }
    /// 
    ///   private string _name;
    ///   public string Name {
    ///     get { return _name; }
    ///     set {
    ///       _name = value;
    ///       NotifyChanged("LastName"); // Warning: Should be "Name"
    ///     }
    ///   }
    /// }
    /// </code></example>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
        public NotifyPropertyChangedInvocatorAttribute() { }
        /// <summary>
        /// parameterName names the parameter that carries the changed property name. The
        /// parameterless form leaves it null.
        /// </summary>
        public NotifyPropertyChangedInvocatorAttribute([NotNull] string parameterName)
        {
            ParameterName = parameterName;
        }
        [CanBeNull] public string ParameterName { get; private set; }
    }
    
    /// <summary>
    /// Describes dependency between method input and output.
    /// <para>Function Definition Table syntax:</para>
    /// <list>
    ///   <item>FDT     ::= FDTRow [;FDTRow]*</item>
    ///   <item>FDTRow  ::= Input =&gt; Output | Output &lt;= Input</item>
    ///   <item>Input   ::= ParameterName: Value [, Input]*</item>
    ///   <item>Output  ::= [ParameterName: Value]* {halt|stop|void|nothing|Value}</item>
    ///   <item>Value   ::= true | false | null | notnull | canbenull</item>
    /// </list>
    /// If method has single input parameter, it's name could be omitted.<br />
    /// Using <c>halt</c> (or <c>void</c>/<c>nothing</c>, which is the same)
    /// for method output means that the method doesn't return normally.<br />
    /// <c>canbenull</c> annotation is only applicable for output parameters.<br />
    /// You can use multiple [ContractAnnotation] for each FDT row,
    /// or use single attribute with rows separated by semicolon. <br />
    /// </summary>
    /// <example><code>
    /// [ContractAnnotation("=&gt; halt")]
    /// public static void TerminationMethod()
    ///
    /// [ContractAnnotation("halt &lt;= condition: false")]
    /// public static void Assert(bool condition, string text) // regular assertion method
    ///
    /// [ContractAnnotation("s:null => true")]
    /// public static bool IsNullOrEmpty(this string s) // string.IsNullOrEmpty()
    ///
    /// // A method that returns null if the parameter is null, and notnull if the parameter is notnull.
    /// [ContractAnnotation("null => null; notnull => notnull")]
    /// public static string Transform(string s) // Custom string transformation, does not return null
    /// </code></example>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    internal sealed class ContractAnnotationAttribute : Attribute
    {
        /// <summary>
        /// Same as the two-argument form with forceFullStates false.
        /// </summary>
        public ContractAnnotationAttribute([NotNull] string contract)
            : this(contract, false)
        { }

        /// <summary>
        /// forceFullStates asks the analysis to consider every state given in the contract, not
        /// only the ones it infers.
        /// </summary>
        public ContractAnnotationAttribute([NotNull] string contract, bool forceFullStates)
        {
            Contract = contract;
            ForceFullStates = forceFullStates;
        }
        [NotNull] public string Contract { get; private set; }
        public bool ForceFullStates { get; private set; }
    }

    /// <summary>
    /// Indicates that marked element should be localized or not.
    /// </summary>
    /// <example><code>
    /// [LocalizationRequiredAttribute(true)]
    /// public class Foo {
    ///   private string str = "my string"; // Warning: Localizable string
    /// }
    /// </code></example>
    [AttributeUsage(AttributeTargets.All)]
    internal sealed class LocalizationRequiredAttribute : Attribute
    {
        /// <summary>
        /// Marks the element as needing localization.
        /// </summary>
        public LocalizationRequiredAttribute() : this(true) { }
        public LocalizationRequiredAttribute(bool required)
        {
            Required = required;
        }
        public bool Required { get; private set; }
    }

    /// <summary>
    /// Indicates that value of the marked type (or its derivatives)
    /// cannot be compared using '==' or '!=' operators and <c>Equals()</c>
    /// should be used instead. However, using '==' or '!=' for comparison
    /// with <c>null</c> is always permitted.
    /// </summary>
    /// <example><code>
    /// [CannotApplyEqualityOperator]
    /// class NoEquality { }
    /// class UsesNoEquality {
    ///   public void Test() {
    ///     var ca1 = new NoEquality();
    ///     var ca2 = new NoEquality();
    ///     if (ca1 != null) { // OK
    ///       bool condition = ca1 == ca2; // Warning
    ///     }
    ///   }
    /// }
    /// </code></example>
    [AttributeUsage(
        AttributeTargets.Interface | AttributeTargets.Class | AttributeTargets.Struct)]
    internal sealed class CannotApplyEqualityOperatorAttribute : Attribute { }

    /// <summary>
    /// When applied to a target attribute, specifies a requirement for any type which is marked with
    /// the target attribute to implement or inherit a specific type or types.
    /// </summary>
    /// <example><code>
    /// [BaseTypeRequired(typeof(IComponent)] // Specify requirement
    /// public class ComponentAttribute : Attribute { }
    /// 
    /// [Component] // ComponentAttribute requires implementing IComponent interface
    /// public class MyComponent : IComponent { }
    /// </code></example>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    [BaseTypeRequired(typeof(Attribute))]
    internal sealed class BaseTypeRequiredAttribute : Attribute
    {
        /// <summary>
        /// baseType is the type that every class marked with the target attribute must implement or
        /// inherit.
        /// </summary>
        public BaseTypeRequiredAttribute([NotNull] Type baseType)
        {
            BaseType = baseType;
        }
        [NotNull] public Type BaseType { get; private set; }
    }
}
