// Stand-in for Tellavan.ExpressionParser: evaluates a formula with [CODE] variables through NCalc.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Tellavan.ExpressionParser
{
	public class ExpressionParser
	{
		/// <summary>Gets the values of the bracketed variables, keyed by the upper-cased token.</summary>
		public delegate Dictionary<string, decimal?> GetParametersDelegate(string[] variables);

		readonly string expression;
		readonly GetParametersDelegate getParameters;

		public ExpressionParser(string expression, GetParametersDelegate getParameters)
		{
			this.expression = expression;
			this.getParameters = getParameters;
		}

		/// <summary>The formula's value, or null when a variable has no value.</summary>
		public double? Calculate()
		{
			string[] variables = Regex.Matches(expression, @"\[[^\]]+\]").Select(m => m.Value).Distinct().ToArray();
			Dictionary<string, decimal?> values = getParameters(variables);
			var ncalc = new NCalc.Expression(expression);
			foreach (string variable in variables)
			{
				decimal? value;
				if (!values.TryGetValue(variable.ToUpper(), out value) || !value.HasValue)
					return null;
				ncalc.Parameters[variable.Substring(1, variable.Length - 2)] = (double)value.Value;
			}
			return Convert.ToDouble(ncalc.Evaluate());
		}
	}
}
