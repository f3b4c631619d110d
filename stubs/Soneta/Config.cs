// Plain stand-in for the enova365 host (Soneta.Config): the configuration tree, kept in the Login's
// database; an attribute keeps the object it was given.
using Soneta.Business;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Soneta.Config
{
    public enum CfgNodeType { Normal, Record }

    public enum AttributeType { Boolean, String, Integer }

    public class CfgManager(Session session)
    {
        public CfgNode Root => session.Login.Database.CfgRoot;
    }

    public class CfgNode
    {
        private readonly List<CfgNode> nodes = new();
        private readonly List<CfgAttribute> attributes = new();

        internal CfgNode(string name, CfgNodeType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }
        public CfgNodeType Type { get; }

        public CfgNode FindSubNode(string name, bool required) =>
            nodes.FirstOrDefault(n => n.Name == name) ?? (required ? throw new KeyNotFoundException(name) : null);

        public CfgNode AddNode(string name, CfgNodeType type)
        {
            var node = new CfgNode(name, type);
            nodes.Add(node);
            return node;
        }

        public CfgAttribute FindAttribute(string name, bool required) =>
            attributes.FirstOrDefault(a => a.Name == name) ?? (required ? throw new KeyNotFoundException(name) : null);

        public CfgAttribute AddAttribute(string name, AttributeType type, object value)
        {
            var attribute = new CfgAttribute { Name = name, Type = type, Value = value };
            attributes.Add(attribute);
            return attribute;
        }
    }

    public class CfgAttribute
    {
        public string Name { get; init; }
        public AttributeType Type { get; init; }
        public object Value { get; set; }
    }
}
