// Stand-in for NHibernate.Validator: the two constraints the model uses and the engine that checks them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace NHibernate.Validator.Constraints
{
	/// <summary>Base of the constraints: checks one property value.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public abstract class ConstraintAttribute : Attribute
	{
		public string Message { get; set; }

		public abstract bool IsValid(object value);
	}

	public class NotNullNotEmptyAttribute : ConstraintAttribute
	{
		public NotNullNotEmptyAttribute()
		{
			Message = "may not be null or empty";
		}

		public override bool IsValid(object value)
		{
			return value != null && value.ToString().Length > 0;
		}
	}

	public class AssertTrueAttribute : ConstraintAttribute
	{
		public AssertTrueAttribute()
		{
			Message = "assertion failed";
		}

		public override bool IsValid(object value)
		{
			return value is bool && (bool)value;
		}
	}
}

namespace NHibernate.Validator.Engine
{
	using NHibernate.Validator.Constraints;

	public class InvalidValue
	{
		public string PropertyName { get; set; }
		public string Message { get; set; }
	}

	public class ValidatorEngine
	{
		/// <summary>Every constraint on the entity's public properties that its value breaks.</summary>
		public InvalidValue[] Validate(object entity)
		{
			var invalid = new List<InvalidValue>();
			foreach (PropertyInfo property in entity.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				foreach (ConstraintAttribute constraint in property.GetCustomAttributes(typeof(ConstraintAttribute), true))
				{
					if (!constraint.IsValid(property.GetValue(entity, null)))
						invalid.Add(new InvalidValue { PropertyName = property.Name, Message = constraint.Message });
				}
			}
			return invalid.ToArray();
		}
	}
}
