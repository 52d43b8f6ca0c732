// Stand-in for the maker's protocol library, which can't be had here: it holds only the
// attributes and the interface that the protocol generator's analyzers read.
using System;

namespace LorvoVel.Protocol.Attributes
{
    /// <summary>
    /// Marks a class whose int constants are error codes; Module is copied onto each code.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ErrorCodeContainerAttribute : Attribute
    {
        public string Module { get; set; }
    }

    /// <summary>
    /// Marks an error code constant with its description and an optional category.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ErrorCodeAttribute : Attribute
    {
        public ErrorCodeAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; }

        public string Category { get; set; }
    }
}

namespace LorvoVel.Protocol.Codec
{
    /// <summary>
    /// Marks a protobuf message type.
    /// </summary>
    public interface IProtoMessage
    {
    }
}
