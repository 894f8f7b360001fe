// Stand-in for NHibernate.Search's mapping attributes: which classes and properties go into the full-text index.
using System;

namespace NHibernate.Search.Attributes
{
	public enum Index
	{
		Tokenized,
		UnTokenized
	}

	public enum Store
	{
		No,
		Yes
	}

	/// <summary>The class gets an index of its own, in a folder named after the class.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class IndexedAttribute : Attribute
	{
	}

	/// <summary>The property that identifies the document; always stored and never tokenized.</summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class DocumentIdAttribute : Attribute
	{
	}

	/// <summary>The property becomes a field of the same name.</summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class FieldAttribute : Attribute
	{
		public FieldAttribute()
		{
		}

		public FieldAttribute(Index index)
		{
			Index = index;
		}

		public Index Index { get; set; }

		public Store Store { get; set; }
	}

	/// <summary>
	/// The fields of the referenced object go into the owner's document, named Prefix + property name;
	/// Depth is how many levels of embedding are followed from here.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class IndexedEmbeddedAttribute : Attribute
	{
		public int Depth { get; set; } = int.MaxValue;

		public string Prefix { get; set; }
	}

	/// <summary>The objects in this property embed this one, so a change here re-indexes them.</summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ContainedInAttribute : Attribute
	{
	}
}
