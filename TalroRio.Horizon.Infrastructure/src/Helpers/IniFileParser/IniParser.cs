using System.Text;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.Interfaces.Ini;
using TalroRio.Horizon.Infrastructure.Helpers.IniFileParser.Extensions;
using TalroRio.Horizon.Infrastructure.Helpers.IniFileParser.Models;

namespace TalroRio.Horizon.Infrastructure.Services
{
	/// <summary>
	/// Provides methods for parsing INI file content into <see cref="IniDocument"/> objects.
	/// </summary>
	public class IniParserService
	{
		/// <summary>
		/// Log component identifier for diagnostic messages emitted by this parser.
		/// </summary>
		private const string LogComponent = "IniParser";

		/// <summary>
		/// The character used to denote comments in the INI file.
		/// </summary>
		private readonly char _commentChar;

		/// <summary>
		/// Indicates whether duplicate keys are allowed in the INI file.
		/// </summary>
		private readonly bool _allowDuplicateKeys;

		/// <summary>
		/// Indicates whether duplicate section are allowed in the INI file.
		/// </summary>
		private readonly bool _allowDuplicateSections;

		/// <summary>
		/// Indicates whether to skip duplicate sections instead of throwing an exception.
		/// </summary>
		private readonly bool _skipDuplicateSections;

		/// <summary>
		/// Indicates whether to skip invalid ini lines instead of throwing an exception.
		/// </summary>
		private readonly bool _skipInvalidLines;

		/// <summary>
		/// Optional diagnostic sink.  When <c>null</c> no messages are emitted.
		/// </summary>
		private readonly ILoggingService? _logger;

		/// <summary>
		/// Initializes a new instance of the <see cref="IniParserService"/> class.
		/// </summary>
		/// <param name="commentChar">
		/// Character that starts a comment line (must be at line start, after trimming whitespace).
		/// </param>
		/// <param name="allowDuplicateKeys">Whether to permit duplicate keys. When <c>false</c> duplicates are treated as errors.</param>
		/// <param name="allowDuplicateSections">Whether to permit duplicate section headers. When <c>false</c> duplicates are treated as errors.</param>
		/// <param name="skipDuplicateSections">When <c>true</c> duplicate sections are silently skipped (keys in the skipped section are discarded until the next valid section header).</param>
		/// <param name="skipInvalidLines">When <c>true</c> lines that cannot be parsed are silently skipped.</param>
		/// <param name="logger">Optional logging service. When provided, the parser emits warnings for skipped lines, duplicate sections, and other recoverable issues.</param>
		/// <seealso cref="IniDocument"/>
		/// <seealso cref="IniSectionAdapter"/>
		/// <seealso cref="SectionDataCollection"/>
		/// <seealso cref="KeyDataCollection"/>
		public IniParserService(
			char commentChar = ';',
			bool allowDuplicateKeys = true,
			bool allowDuplicateSections = false,
			bool skipDuplicateSections = false,
			bool skipInvalidLines = false,
			ILoggingService? logger = null)
		{
			_commentChar = commentChar;
			_allowDuplicateKeys = allowDuplicateKeys;
			_allowDuplicateSections = allowDuplicateSections;
			_skipDuplicateSections = skipDuplicateSections;
			_skipInvalidLines = skipInvalidLines;
			_logger = logger;
		}

		/// <summary>
		/// Parses INI content from a string.
		/// </summary>
		/// <param name="iniText">The INI content as a string.</param>
		/// <param name="sourcePath">
		/// Optional file path used for diagnostic messages.  When the content
		/// originates from a file, passing the path makes error messages more
		/// useful.  May be <c>null</c> when parsing from memory.
		/// </param>
		/// <returns>An <see cref="IniDocument"/> representing the parsed INI content.</returns>
		/// <exception cref="ArgumentException">Thrown when <paramref name="iniText"/> is null or whitespace.</exception>
		/// <exception cref="InvalidDataException">Thrown when the INI content is malformed and a strict parsing option is set.</exception>
		public IIniDocument Parse(string iniText, string? sourcePath = null)
		{
			// Rejecting empty or whitespace-only text here means an empty file never yields an
			// empty document; callers reading a blank file get an ArgumentException rather than a
			// document with no sections.
			ArgumentException.ThrowIfNullOrWhiteSpace(iniText);

			IniDocument document = new IniDocument();
			SectionData? currentSection = null;

			// Comment lines are held here until the next section header or key line claims them;
			// any line that is skipped or rejected clears the list, so comments never jump past a
			// discarded line onto a later entry.
			List<string> pendingComments = [];
			int lineNumber = 0;

			// Tracks whether we are currently skipping a duplicate section's keys.
			bool skipCurrentSection = false;

			// Keys seen before the first section header land in the document's global keys,
			// because currentSection stays null until a header is accepted.
			using (StringReader reader = new StringReader(iniText))
			{
				string? line;
				while ((line = reader.ReadLine()) != null)
				{
					// Counted before the blank-line check, so reported numbers are one-based and
					// match the physical line in the file, blank lines included.
					lineNumber++;
					string trimmedLine = line.Trim();

					if (string.IsNullOrWhiteSpace(trimmedLine))
						continue;

					// Comment — accumulate for the next structural line.
					if (trimmedLine.StartsWith(_commentChar))
					{
						// TrimStart removes every leading comment character, so ";;; note" and ";
						// note" both store "note".
						string comment = trimmedLine.TrimStart(_commentChar).Trim();
						pendingComments.Add(comment);
						continue;
					}

					// Section header.
					if (trimmedLine.StartsWith('[') && trimmedLine.EndsWith(']'))
					{
						// A header needs both brackets after trimming; "[a" falls through to the
						// key/value check and, having no '=', is reported as invalid syntax. For
						// "[ Main ]" the name stored is "Main".
						string sectionName = trimmedLine.Substring(1, trimmedLine.Length - 2).Trim();

						if (string.IsNullOrWhiteSpace(sectionName))
						{
							if (_skipInvalidLines)
							{
								_logger?.LogWarning(LogComponent,
									$"Empty section name at line {lineNumber} in '{sourcePath ?? "<text>"}'. Skipping line.");
								pendingComments.Clear();
							}
							else
							{
								throw new InvalidDataException($"Line {lineNumber}: Empty section name");
							}
						}
						else if (!_allowDuplicateSections && document.Sections.Contains(sectionName))
						{
							if (_skipDuplicateSections)
							{
								_logger?.LogWarning(LogComponent,
									$"Duplicate section '[{sectionName}]' at line {lineNumber} in '{sourcePath ?? "<text>"}'. " +
									$"Skipping duplicate; subsequent keys will be discarded until the next section header.");
								// Setting currentSection to null alone would send the following
								// keys into the global keys; this flag is what makes them be
								// dropped instead.
								skipCurrentSection = true;
								currentSection = null;
								pendingComments.Clear();
							}
							else
							{
								throw new InvalidDataException($"Line {lineNumber}: Duplicate section '{sectionName}'");
							}
						}
						else
						{
							skipCurrentSection = false;
							// When duplicate sections are allowed, GetOrAdd returns the existing
							// section, so a repeated header merges its keys into the first one and
							// appends its comments to the section's list.
							currentSection = document.Sections.GetOrAdd(sectionName);

							foreach (string pendingComment in pendingComments)
								currentSection.Comments.Add(pendingComment);

							pendingComments.Clear();
						}

						continue;
					}

					// After skipping a duplicate section, discard keys until the next valid section.
					if (skipCurrentSection)
					{
						pendingComments.Clear();
						continue;
					}

					// Key–value pair.
					int equalsIndex = trimmedLine.IndexOf('=');
					// Requiring an index above zero means a line starting with '=' is treated as
					// invalid syntax rather than as an empty key. Only the first '=' splits, so
					// "a=b=c" gives key "a" and value "b=c".
					if (equalsIndex > 0)
					{
						string key = trimmedLine.Substring(0, equalsIndex).Trim();
						string value = trimmedLine.Substring(equalsIndex + 1).Trim();

						// The key can still be empty here when only whitespace precedes the '=',
						// as in "  =x" trimmed to "=x"... no; as in "\t =x" where the tab survives
						// Trim only if not whitespace, so this mainly guards keys that trim to
						// nothing.
						if (string.IsNullOrWhiteSpace(key))
						{
							if (_skipInvalidLines)
							{
								_logger?.LogWarning(LogComponent,
									$"Empty key name at line {lineNumber} in '{sourcePath ?? "<text>"}'. Skipping line.");
								pendingComments.Clear();
								continue;
							}

							throw new InvalidDataException($"Line {lineNumber}: Empty key name");
						}

						if (currentSection is not null)
						{
							if (!_allowDuplicateKeys && currentSection.Keys.HasKey(key))
							{
								throw new InvalidDataException(
									$"Line {lineNumber}: Duplicate key '{key}' in section '[{currentSection.Name}]'");
							}

							// With duplicate keys allowed, a repeated key overwrites the earlier
							// value in place and its comments are appended to the existing list,
							// so one entry can collect comments from several lines.
							currentSection.Keys[key] = value;
							KeyData? lastKey = currentSection.Keys.GetKeyData(key);

							if (lastKey is not null)
							{
								foreach (string comment in pendingComments)
									lastKey.Comments.Add(comment);
							}
						}
						else
						{
							if (!_allowDuplicateKeys && document.Global.HasKey(key))
							{
								throw new InvalidDataException($"Line {lineNumber}: Duplicate global key '{key}'");
							}

							document.Global[key] = value;
							KeyData? lastKey = document.Global.GetKeyData(key);

							if (lastKey is not null)
							{
								foreach (string comment in pendingComments)
									lastKey.Comments.Add(comment);
							}
						}

						// Cleared after every key so each comment attaches to the first structural
						// line after it and to no other.
						pendingComments.Clear();
						continue;
					}

					// Unrecognised line.
					if (_skipInvalidLines)
					{
						_logger?.LogWarning(LogComponent,
							$"Invalid INI syntax at line {lineNumber} in '{sourcePath ?? "<text>"}': '{trimmedLine}'. Skipping line.");
						pendingComments.Clear();
						continue;
					}

					throw new InvalidDataException($"Line {lineNumber}: Invalid INI syntax: '{trimmedLine}'");
				} // while

				return document;
			} // using (StringReader reader = new StringReader(iniText))
		}

		/// <summary>
		/// Parses an INI file from a file path.
		/// </summary>
		/// <param name="filePath">The path to the INI file.</param>
		/// <returns>An <see cref="IniDocument"/> representing the parsed INI content.</returns>
		/// <exception cref="ArgumentException">Thrown when <paramref name="filePath"/> is null or whitespace.</exception>
		/// <exception cref="FileNotFoundException">Thrown when the file does not exist.</exception>
		public IIniDocument ParseFile(string filePath)
		{
			ArgumentException.ThrowIfNullOrWhiteSpace(filePath);

			if (!File.Exists(filePath))
			{
				throw new FileNotFoundException($"INI file not found: {filePath}");
			}

			// The whole file is read into memory and decoded as UTF-8 before parsing; the path is
			// passed on only so warnings and errors name the file.
			string content = File.ReadAllText(filePath, System.Text.Encoding.UTF8);
			return Parse(content, filePath);
		}

		/// <summary>
		/// Attempts to parse INI content from a string, returning false on failure.
		/// </summary>
		/// <param name="iniText">The INI content as a string.</param>
		/// <param name="document">When this method returns, contains the parsed document if successful; otherwise, null.</param>
		/// <returns>True if parsing succeeded; otherwise, false.</returns>
		public bool TryParse(string iniText, out IIniDocument? document)
		{
			// Every exception is swallowed, including ArgumentException for blank text, so false
			// covers both bad input and malformed content with no detail on which.
			document = null;
			try
			{
				document = Parse(iniText);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Attempts to parse an INI file from a file path, returning false on failure.
		/// </summary>
		/// <param name="filePath">The path to the INI file.</param>
		/// <param name="document">When this method returns, contains the parsed document if successful; otherwise, null.</param>
		/// <returns>True if parsing succeeded; otherwise, false.</returns>
		public bool TryParseFile(string filePath, out IIniDocument? document)
		{
			document = null;
			try
			{
				document = ParseFile(filePath);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Creates an empty document to fill and write.
		/// </summary>
		public IIniDocument CreateDocument() => new IniDocument();

		/// <summary>
		/// Writes the document (global keys first, then the sections with their comments) as UTF-8
		/// without a byte order mark. With <paramref name="backup"/> an existing file is first copied to
		/// the same name with the extension ".bak", e.g. "3DEffect.ini" to "3DEffect.bak".
		/// </summary>
		public void WriteToFile(IIniDocument document, string filePath, bool backup = false)
		{
			IniDocument doc = (IniDocument)document;
			if (backup && File.Exists(filePath))
				File.Copy(filePath, Path.ChangeExtension(filePath, ".bak"), true);

			StringBuilder text = new();
			foreach (KeyData key in doc.Global)
			{
				foreach (string comment in key.Comments)
					text.AppendLine($"; {comment}");
				text.AppendLine($"{key.Key}={key.Value}");
			}
			if (text.Length > 0 && doc.Sections.Count > 0)
				text.AppendLine();
			text.Append(doc.Sections.ToFormattedString());
			File.WriteAllText(filePath, text.ToString(), new UTF8Encoding(false));
		}
	}
}
