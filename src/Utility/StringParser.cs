using System;

namespace Elvevik.Utility
{
	/// <summary>
	/// Walks through a text with a current position: skips to markers and extracts the text between
	/// them. Searches are ordinal and start at the current position; a marker that is not found
	/// leaves the position where it was.
	/// </summary>
	class StringParser
	{
		private readonly string _content;
		private int _position;

		/// <summary>
		/// A null text is treated as empty, so every search on it fails.
		/// </summary>
		public StringParser(string content)
		{
			_content = content ?? string.Empty;
		}

		/// <summary>
		/// Moves to the first character after the next occurrence of text.
		/// </summary>
		public bool skipToEndOf(string text)
		{
			var index = _content.IndexOf(text, _position, StringComparison.Ordinal);
			if (index == -1) return false;
			_position = index + text.Length;
			return true;
		}

		/// <summary>
		/// Moves to the first character of the next occurrence of text.
		/// </summary>
		public bool skipToStartOf(string text)
		{
			var index = _content.IndexOf(text, _position, StringComparison.Ordinal);
			if (index == -1) return false;
			_position = index;
			return true;
		}

		/// <summary>
		/// Takes the text from the current position up to the next delimiter, and moves past the
		/// delimiter. Result is left unchanged when the delimiter is not found.
		/// </summary>
		public bool extractTo(string delimiter, ref string result)
		{
			var index = _content.IndexOf(delimiter, _position, StringComparison.Ordinal);
			if (index == -1) return false;
			result = _content.Substring(_position, index - _position);
			_position = index + delimiter.Length;
			return true;
		}

		/// <summary>
		/// Takes the rest of the text and moves to its end.
		/// </summary>
		public bool extractToEnd(ref string result)
		{
			result = _content.Substring(_position);
			_position = _content.Length;
			return true;
		}

		public void resetPosition()
		{
			_position = 0;
		}
	}
}
