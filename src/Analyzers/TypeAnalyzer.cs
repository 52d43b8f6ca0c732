using Microsoft.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorvoVel.CodeGen.Analyzers;

/// <summary>
/// Provides utilities for analyzing type symbols.
/// </summary>
public static class TypeAnalyzer
{
    /// <summary>
    /// Gets the fully qualified name of a type.
    /// </summary>
    public static string GetFullyQualifiedName(ITypeSymbol type)
    {
        return type.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat);
    }

    /// <summary>
    /// Gets the simple name of a type.
    /// </summary>
    public static string GetShortName(ITypeSymbol type)
    {
        return type.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat);
    }

    /// <summary>
    /// Gets the containing namespace of a type.
    /// </summary>
    public static string? GetNamespace(ITypeSymbol type)
    {
        // Types in the global namespace return null instead of an empty string, so callers can
        // emit no namespace declaration.
        return type.ContainingNamespace?.IsGlobalNamespace == true
            ? null
            : type.ContainingNamespace?.ToDisplayString();
    }

    /// <summary>
    /// Checks if the type implements a specific interface.
    /// </summary>
    public static bool ImplementsInterface(ITypeSymbol type, string interfaceFullName)
    {
        // AllInterfaces includes interfaces inherited through base types and other interfaces. The
        // name must match the default display format, so a generic interface is written with its
        // arguments, e.g. "System.Collections.Generic.IEnumerable<int>".
        return type.AllInterfaces.Any(i => i.ToDisplayString() == interfaceFullName);
    }

    /// <summary>
    /// Checks if the type inherits from a specific base type.
    /// </summary>
    public static bool InheritsFrom(ITypeSymbol type, string baseTypeFullName)
    {
        // Starts at the base type, so a type is never reported as inheriting from itself;
        // IsAssignableTo checks identity separately.
        var current = type.BaseType;
        while (current != null)
        {
            if (current.ToDisplayString() == baseTypeFullName)
                return true;
            current = current.BaseType;
        }
        return false;
    }

    /// <summary>
    /// Determines if a type is assignable to a specific type.
    /// </summary>
    public static bool IsAssignableTo(ITypeSymbol type, string targetTypeFullName)
    {
        // Identity, then the base chain, then interfaces; the first match wins. Each test is a
        // plain display-string comparison, so no conversions are considered.
        if (type.ToDisplayString() == targetTypeFullName)
            return true;

        if (InheritsFrom(type, targetTypeFullName))
            return true;

        if (ImplementsInterface(type, targetTypeFullName))
            return true;

        return false;
    }

    /// <summary>
    /// Parses a generic type and returns its type arguments.
    /// </summary>
    public static GenericTypeInfo? ParseGenericType(ITypeSymbol type)
    {
        if (type is not INamedTypeSymbol namedType || !namedType.IsGenericType)
            return null;

        var typeArguments = namedType.TypeArguments.ToArray();
        // ConstructedFrom gives the unbound form, e.g. List<int> gives
        // "System.Collections.Generic.List<T>".
        var constructedName = namedType.ConstructedFrom.ToDisplayString();

        return new GenericTypeInfo(constructedName, typeArguments);
    }

    /// <summary>
    /// Determines the async return type from a method's return type.
    /// </summary>
    public static AsyncTypeInfo AnalyzeAsyncType(ITypeSymbol type)
    {
        var displayString = type.ToDisplayString();

        // Check for void (non-async)
        if (displayString == "void")
        {
            return new AsyncTypeInfo(AsyncKind.Sync, null);
        }

        // Check for Task
        if (displayString == "System.Threading.Tasks.Task")
        {
            return new AsyncTypeInfo(AsyncKind.Task, null);
        }

        // Check for ValueTask
        if (displayString == "System.Threading.Tasks.ValueTask")
        {
            return new AsyncTypeInfo(AsyncKind.ValueTask, null);
        }

        // Check for Task<T>
        if (type is INamedTypeSymbol namedType && namedType.IsGenericType)
        {
            // OriginalDefinition shows the declared type parameter name, so Task<int> displays as
            // "System.Threading.Tasks.Task<TResult>".
            var originalDefinition = namedType.OriginalDefinition.ToDisplayString();

            if (originalDefinition == "System.Threading.Tasks.Task<TResult>")
            {
                // Task<TResult> and ValueTask<TResult> each have exactly one type argument, so
                // index 0 is always present here.
                var resultType = namedType.TypeArguments[0];
                return new AsyncTypeInfo(AsyncKind.TaskOfT, resultType);
            }

            if (originalDefinition == "System.Threading.Tasks.ValueTask<TResult>")
            {
                var resultType = namedType.TypeArguments[0];
                return new AsyncTypeInfo(AsyncKind.ValueTaskOfT, resultType);
            }
        }

        // Default: assume sync with return value
        return new AsyncTypeInfo(AsyncKind.Sync, type);
    }

    /// <summary>
    /// Determines if a type is nullable (reference type or Nullable&lt;T&gt;).
    /// </summary>
    public static bool IsNullable(ITypeSymbol type)
    {
        // For reference types this depends on nullable annotations being enabled; an unannotated
        // or oblivious "string" returns false.
        if (type.NullableAnnotation == NullableAnnotation.Annotated)
            return true;

        if (type is INamedTypeSymbol namedType && namedType.IsGenericType)
        {
            // Nullable<int> is reported through the ConstructedFrom form "System.Nullable<T>",
            // which matches whether or not the annotation flag is set.
            if (namedType.ConstructedFrom.ToDisplayString() == "System.Nullable<T>")
                return true;
        }

        return false;
    }

    /// <summary>
    /// Gets the underlying type of a Nullable&lt;T&gt;.
    /// </summary>
    public static ITypeSymbol? GetNullableUnderlyingType(ITypeSymbol type)
    {
        if (type is INamedTypeSymbol namedType && namedType.IsGenericType)
        {
            if (namedType.ConstructedFrom.ToDisplayString() == "System.Nullable<T>")
            {
                // Nullable<T> has exactly one type argument.
                return namedType.TypeArguments[0];
            }
        }

        return null;
    }

    /// <summary>
    /// Determines if a type is a collection type.
    /// </summary>
    public static bool IsCollectionType(ITypeSymbol type)
    {
        // The generic name uses metadata form "`1", which the default display format never
        // produces, so in practice only the non-generic IEnumerable check can match.
        return ImplementsInterface(type, "System.Collections.IEnumerable") ||
               ImplementsInterface(type, "System.Collections.Generic.IEnumerable`1");
    }

    /// <summary>
    /// Determines if a type is a primitive/simple type.
    /// </summary>
    public static bool IsPrimitiveType(ITypeSymbol type)
    {
        // String and decimal count as primitive here even though they are not CLR primitives;
        // IntPtr and enums (whose SpecialType is None) do not.
        return type.SpecialType switch
        {
            SpecialType.System_Boolean => true,
            SpecialType.System_Byte => true,
            SpecialType.System_SByte => true,
            SpecialType.System_Int16 => true,
            SpecialType.System_UInt16 => true,
            SpecialType.System_Int32 => true,
            SpecialType.System_UInt32 => true,
            SpecialType.System_Int64 => true,
            SpecialType.System_UInt64 => true,
            SpecialType.System_Single => true,
            SpecialType.System_Double => true,
            SpecialType.System_Char => true,
            SpecialType.System_String => true,
            SpecialType.System_Decimal => true,
            _ => false
        };
    }
}

/// <summary>
/// Information about async wrapper types.
/// </summary>
public readonly record struct AsyncTypeInfo(
    AsyncKind Kind,
    ITypeSymbol? ResultType)
{
    /// <summary>
    /// Both plain void and a value-returning method are Sync; HasResult tells them apart, since
    /// void has a null ResultType.
    /// </summary>
    public bool IsAsync => Kind != AsyncKind.Sync;
    public bool HasResult => ResultType is not null;
}
