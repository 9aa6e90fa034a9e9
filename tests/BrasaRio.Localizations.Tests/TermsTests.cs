/*
 * Checks every string term of each resource class: the count of terms, that each has a value, that
 * its braces pair up, and that it formats with ten arguments. Each term is read by reflection and
 * checked in turn.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BrasaRio.Localizations.Properties.Client;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Localizations.Properties.Services;
using Xunit;

namespace BrasaRio.Localizations.Tests
{
	public class TermsTests
	{
		[Theory]
		[InlineData(typeof(ClientTerms), 661)]
		[InlineData(typeof(CoreTerms), 429)]
		[InlineData(typeof(ServicesTerms), 126)]
		public void EveryTerm_HasAValue_ThatFormatsCleanly(Type terms, int count)
		{
			// Only public static string properties count as terms, so any other members of the
			// resource class are left out.
			var properties = terms.GetProperties(BindingFlags.Public | BindingFlags.Static).Where(p => p.PropertyType == typeof(string)).ToList();
			// The expected count changes whenever a term is added or removed, so this InlineData
			// must be updated with the resources.
			Assert.Equal(count, properties.Count);
			// Ten arguments cover placeholders {0} to {9}; a term that uses {10} would make
			// string.Format throw.
			var args = Enumerable.Range(0, 10).Select(i => (object)("arg" + i)).ToArray();
			foreach (var property in properties)
			{
				var value = (string)property.GetValue(null);
				Assert.False(string.IsNullOrWhiteSpace(value), property.Name + " has no value");
				// Escaped braces are dropped first and plain {n} placeholders next, so any brace
				// left over is an error. For example, "{{x}} {0}" becomes "x {0}" and then "x ",
				// which passes. A formatted placeholder such as "{0:N2}" is not removed and fails
				// this check.
				var bare = Regex.Replace(value.Replace("{{", "").Replace("}}", ""), @"\{\d+\}", "");
				Assert.True(bare.IndexOfAny(new[] { '{', '}' }) < 0, property.Name + " has unbalanced braces: " + value);
				// Throws FormatException, and so fails the test, on any placeholder that
				// string.Format rejects.
				string.Format(value, args);
			}
		}
	}
}
