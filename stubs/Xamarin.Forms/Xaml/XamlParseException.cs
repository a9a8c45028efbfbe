// Stands in for Xamarin.Forms.Xaml.XamlParseException: what the XAML loader throws, with the line of the XAML.
using System;

namespace Xamarin.Forms.Xaml
{
	public class XamlParseException : Exception
	{
		public XamlParseException(string message) : base(message)
		{
		}
	}
}
