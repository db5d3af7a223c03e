/*
 * Thrown by DescriptorResolver when no set entry matches; Value holds the string that failed.
 */
using System;
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
	public class UnresolvedDescriptorException : ArgumentException
	{
		private string value;

		public UnresolvedDescriptorException(string value)
		{
			this.value = value;
		}

		public string Value
		{
			get
			{
				return this.value;
			}
		}
	}
}
