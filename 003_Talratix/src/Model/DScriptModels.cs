/*
 * TypeDecorator derives a description from an original one, and its factory builds a decorator
 * from a JSON definition and a VarType.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
	internal interface TypeDecorator
	{
		string GetDesc(string origDesc);
	}

	internal interface TypeDecoratorFactory
	{
		TypeDecorator Build(JObject def, VarType type);
	}

	internal enum VarType
	{
		Integer,
		Number,
		Object,
		String,
		Empty
	}
}
