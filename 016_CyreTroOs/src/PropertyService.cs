/*
 * Declares contracts for a tree of labelled properties. IPropertyNode adds child nodes or leaf
 * values whose handler maps one JsonValue to another. IPropertyAccessor reads and writes by a path
 * of ids, and IPropertyParent receives sequenced updates and Destroy calls by label.
 */
using System;

using CyreTro.Http;
using CyreTro.Os.App;

using PropertyFunction = System.Func<CyreTro.Os.App.JsonValue, CyreTro.Os.App.JsonValue>;

namespace CyreTro.Os
{
    public interface IPropertyAccessor
    {
        JsonValue Read(System.Collections.Generic.IEnumerable<string> aId);
        JsonValue Write(System.Collections.Generic.IEnumerable<string> aId, JsonValue aValue);
    }

    internal interface IPropertyParent
    {
        void Update(System.Collections.Generic.IEnumerable<string> aId, UInt32 aSequence);
        void Destroy(string aLabel);
    }

    public interface IPropertyValue : IDisposable
    {
        void Update(Action aAction);
    }

    public interface IPropertyNode : IDisposable
    {
        IPropertyNode Add(string aLabel);
        IPropertyValue Add(string aLabel, PropertyFunction aHandler);
    }
}
