/*
 * Collects the pieces of a C# class declaration through chained calls, each of which records state
 * in private fields or lists and returns the same builder, and writes the whole class as text into
 * a CodeBuilder when Build is called. Constructor and method bodies are produced when they are
 * registered: the body callback runs at once against a fresh CodeBuilder, and only the resulting
 * string is stored. Build emits the summary, attributes and header line, then fields, properties,
 * constructors, methods and raw members in that fixed order, whatever order they were added in.
 * None of the inputs are checked, so names, types and modifier combinations reach the output
 * exactly as given.
 */
using System;
using System.Collections.Generic;

namespace LorvoVel.CodeGen.Builders;

/// <summary>
/// C# class declaration builder. Supports fields, properties, constructors, methods.
/// </summary>
public sealed class ClassBuilder
{
    /// <summary>
    /// Used both as the class name in the header and as the name of every emitted constructor.
    /// </summary>
    private readonly string _name;
    private bool _isSealed;
    private bool _isStatic;
    private bool _isPartial;
    private bool _isAbstract;
    private string? _baseClass;
    private string? _summary;
    /// <summary>
    /// Emitted verbatim as the first word of the header; Accessibility replaces it without checking
    /// the value.
    /// </summary>
    private string _accessibility = "public";
    /// <summary>
    /// Interfaces follow the base class in the header in insertion order; adding the same name
    /// twice lists it twice.
    /// </summary>
    private readonly List<string> _interfaces = new();
    private readonly List<string> _attributes = new();
    private readonly List<string> _typeParameters = new();
    /// <summary>
    /// Kept apart from _typeParameters because where clauses go after the base list, while the
    /// parameter names go directly after the class name.
    /// </summary>
    private readonly List<string> _typeConstraints = new();
    private readonly List<FieldDefinition> _fields = new();
    private readonly List<PropertyDefinition> _properties = new();
    private readonly List<ConstructorDefinition> _constructors = new();
    private readonly List<MethodDefinition> _methods = new();
    /// <summary>
    /// Code strings emitted unchanged at the very end of the class body, after all methods.
    /// </summary>
    private readonly List<string> _rawMembers = new();

    public ClassBuilder(string name)
    {
        _name = name;
    }

    public ClassBuilder Accessibility(string value)
    {
        _accessibility = value;
        return this;
    }

    public ClassBuilder Sealed()
    {
        _isSealed = true;
        return this;
    }

    public ClassBuilder Static()
    {
        _isStatic = true;
        return this;
    }

    public ClassBuilder Partial()
    {
        _isPartial = true;
        return this;
    }

    public ClassBuilder Abstract()
    {
        _isAbstract = true;
        return this;
    }

    public ClassBuilder Extends(string baseClass)
    {
        _baseClass = baseClass;
        return this;
    }

    public ClassBuilder Implements(string interfaceName)
    {
        _interfaces.Add(interfaceName);
        return this;
    }

    public ClassBuilder Implements(params string[] interfaceNames)
    {
        _interfaces.AddRange(interfaceNames);
        return this;
    }

    public ClassBuilder Attribute(string attr)
    {
        _attributes.Add(attr);
        return this;
    }

    /// <summary>
    /// Routes through Attribute so it is emitted in order with the others; tool "Gen" and version
    /// "1.0" produce [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Gen", "1.0")].
    /// </summary>
    public ClassBuilder GeneratedCodeAttribute(string tool, string version)
    {
        return Attribute($"global::System.CodeDom.Compiler.GeneratedCodeAttribute(\"{tool}\", \"{version}\")");
    }

    /// <summary>
    /// The name is always recorded, but a clause is added only for a non-null constraint, so
    /// TypeParameter("T", "class") yields "&lt;T&gt;" plus "where T : class".
    /// </summary>
    public ClassBuilder TypeParameter(string name, string? constraint = null)
    {
        _typeParameters.Add(name);
        if (constraint != null)
        {
            _typeConstraints.Add($"where {name} : {constraint}");
        }
        return this;
    }

    public ClassBuilder Summary(string summary)
    {
        _summary = summary;
        return this;
    }

    public ClassBuilder Field(string type, string name, string? initializer = null,
        string accessibility = "private", bool isReadonly = false, bool isStatic = false)
    {
        _fields.Add(new FieldDefinition(accessibility, type, name, initializer, isReadonly, isStatic));
        return this;
    }

    public ClassBuilder ReadonlyField(string type, string name, string? initializer = null)
    {
        // Readonly fields made through this helper are always private and non-static.
        return Field(type, name, initializer, "private", isReadonly: true);
    }

    public ClassBuilder StaticReadonlyField(string type, string name, string? initializer = null,
        string accessibility = "private")
    {
        return Field(type, name, initializer, accessibility, isReadonly: true, isStatic: true);
    }

    public ClassBuilder Property(string type, string name, string accessibility = "public",
        bool hasGetter = true, bool hasSetter = true,
        string? getterAccessibility = null, string? setterAccessibility = null,
        string? initializer = null, bool isRequired = false)
    {
        _properties.Add(new PropertyDefinition(accessibility, type, name,
            hasGetter, hasSetter, getterAccessibility, setterAccessibility, initializer, isRequired, null));
        return this;
    }

    public ClassBuilder ReadonlyProperty(string type, string name, string? initializer = null)
    {
        // Relies on Property's defaults, so the result is public with a getter only.
        return Property(type, name, hasGetter: true, hasSetter: false, initializer: initializer);
    }

    /// <summary>
    /// Always public and getter-only; because Build checks ExpressionBody first, the accessor and
    /// initializer flags stored here are never used.
    /// </summary>
    public ClassBuilder ExpressionProperty(string type, string name, string expression)
    {
        _properties.Add(new PropertyDefinition("public", type, name,
            true, false, null, null, null, false, expression));
        return this;
    }

    /// <summary>
    /// The callback runs now, so state it captures is read at this call and not at Build; only the
    /// ToString text of the new CodeBuilder is kept.
    /// </summary>
    public ClassBuilder Constructor(string parameters, Action<CodeBuilder> body,
        string accessibility = "public", string? baseCall = null)
    {
        var cb = new CodeBuilder("    ");
        body(cb);
        _constructors.Add(new ConstructorDefinition(accessibility, parameters, cb.ToString(), baseCall));
        return this;
    }

    public ClassBuilder Method(string signature, Action<CodeBuilder> body)
    {
        var cb = new CodeBuilder("    ");
        body(cb);
        _methods.Add(new MethodDefinition(signature, cb.ToString(), null));
        return this;
    }

    public ClassBuilder Method(string signature, string summary, Action<CodeBuilder> body)
    {
        var cb = new CodeBuilder("    ");
        body(cb);
        _methods.Add(new MethodDefinition(signature, cb.ToString(), summary));
        return this;
    }

    /// <summary>
    /// Stores no body; Build sees ExpressionBody and writes "signature =&gt; expression;".
    /// </summary>
    public ClassBuilder ExpressionMethod(string signature, string expression)
    {
        _methods.Add(new MethodDefinition(signature, null, null, expression));
        return this;
    }

    public ClassBuilder RawMember(string code)
    {
        _rawMembers.Add(code);
        return this;
    }

    public void Build(CodeBuilder builder)
    {
        if (_summary != null)
        {
            builder.Summary(_summary);
        }

        foreach (var attr in _attributes)
        {
            builder.AppendLine($"[{attr}]");
        }

        // Modifier order is fixed: Sealed() plus Partial() gives "public sealed partial class
        // Name" no matter which was called first.
        var modifiers = new List<string> { _accessibility };
        if (_isSealed) modifiers.Add("sealed");
        if (_isStatic) modifiers.Add("static");
        if (_isAbstract) modifiers.Add("abstract");
        if (_isPartial) modifiers.Add("partial");

        var classDecl = string.Join(" ", modifiers) + " class " + _name;
        // With parameters TKey and TValue on class Cache the header reads "Cache<TKey, TValue>".
        if (_typeParameters.Count > 0)
        {
            classDecl += "<" + string.Join(", ", _typeParameters) + ">";
        }

        // The base class goes first, ahead of the interfaces, matching C#'s rule that a base class
        // must lead the base list.
        var baseParts = new List<string>();
        if (_baseClass != null) baseParts.Add(_baseClass);
        baseParts.AddRange(_interfaces);

        if (baseParts.Count > 0)
        {
            classDecl += " : " + string.Join(", ", baseParts);
        }

        // Each where clause is appended after the base list with a space, e.g. "public class
        // Box<T> : IBox where T : class".
        foreach (var constraint in _typeConstraints)
        {
            classDecl += " " + constraint;
        }

        using (builder.Block(classDecl))
        {
            // Fields
            foreach (var field in _fields)
            {
                var mods = new List<string> { field.Accessibility };
                if (field.IsStatic) mods.Add("static");
                if (field.IsReadonly) mods.Add("readonly");
                var init = field.Initializer != null ? " = " + field.Initializer : "";
                builder.AppendLine(string.Join(" ", mods) + " " + field.Type + " " + field.Name + init + ";");
            }
            // A blank separator line follows a group only when that group has entries.
            if (_fields.Count > 0) builder.AppendLine();

            // Properties
            foreach (var prop in _properties)
            {
                if (prop.ExpressionBody != null)
                {
                    builder.AppendLine($"{prop.Accessibility} {prop.Type} {prop.Name} => {prop.ExpressionBody};");
                }
                else
                {
                    // The required keyword sits between accessibility and type, giving e.g.
                    // "public required string Name { get; set; }".
                    var required = prop.IsRequired ? "required " : "";
                    // Each accessor text ends with a space, so getter and setter together give "{
                    // get; set; }", a private setter gives "{ get; private set; }", and neither
                    // gives "{ }".
                    var getter = prop.HasGetter
                        ? (prop.GetterAccessibility != null ? prop.GetterAccessibility + " get; " : "get; ")
                        : "";
                    var setter = prop.HasSetter
                        ? (prop.SetterAccessibility != null ? prop.SetterAccessibility + " set; " : "set; ")
                        : "";
                    // The initializer brings its own semicolon and is placed after the closing
                    // brace, e.g. "public int Count { get; set; } = 0;".
                    var init = prop.Initializer != null ? " = " + prop.Initializer + ";" : "";
                    builder.AppendLine($"{prop.Accessibility} {required}{prop.Type} {prop.Name} {{ {getter}{setter}}}" + init);
                }
            }
            if (_properties.Count > 0) builder.AppendLine();

            // Constructors
            foreach (var ctor in _constructors)
            {
                // A base call such as "base(name)" becomes "public Name(string name) :
                // base(name)".
                var baseCallStr = ctor.BaseCall != null ? " : " + ctor.BaseCall : "";
                using (builder.Method($"{ctor.Accessibility} {_name}({ctor.Parameters}){baseCallStr}"))
                {
                    // AppendLines writes the stored body text, which was built in its own
                    // CodeBuilder at registration.
                    builder.AppendLines(ctor.Body);
                }
                // A blank line follows every constructor and method, including the last one before
                // raw members.
                builder.AppendLine();
            }

            // Methods
            foreach (var method in _methods)
            {
                // The method summary is written before either form, so it documents both
                // expression-bodied and block methods.
                if (method.Summary != null)
                {
                    builder.Summary(method.Summary);
                }
                // Expression bodies win over block bodies when deciding which form to write.
                if (method.ExpressionBody != null)
                {
                    builder.AppendLine($"{method.Signature} => {method.ExpressionBody};");
                }
                else if (method.Body != null)
                {
                    using (builder.Method(method.Signature))
                    {
                        builder.AppendLines(method.Body);
                    }
                }
                builder.AppendLine();
            }

            // Raw members
            foreach (var raw in _rawMembers)
            {
                builder.AppendLines(raw);
            }
        }
    }

    /// <summary>
    /// Private snapshots of each member's settings, read only inside Build.
    /// </summary>
    private record FieldDefinition(
        string Accessibility, string Type, string Name, string? Initializer,
        bool IsReadonly, bool IsStatic);

    private record PropertyDefinition(
        string Accessibility, string Type, string Name,
        bool HasGetter, bool HasSetter, string? GetterAccessibility, string? SetterAccessibility,
        string? Initializer, bool IsRequired, string? ExpressionBody);

    private record ConstructorDefinition(
        string Accessibility, string Parameters, string Body, string? BaseCall);

    private record MethodDefinition(
        string Signature, string? Body, string? Summary, string? ExpressionBody = null);
}
