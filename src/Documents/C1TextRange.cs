/*
 * A range between two text pointers in an element tree, used to read, copy, replace and format the
 * content between them. Text walks Symbols from Start to End: run text comes out as strings,
 * filtered block end tags become '\n', and any other symbol becomes one
 * ObjectReplacementCharacter. Fragment copies the range into a new document, or deletes the range
 * and pastes a document in its place. The formatting properties read a common value across the
 * range's runs or blocks, giving null, or NaN per thickness side, when they differ. They write
 * through ApplyStyle, splitting runs at the range ends first. An empty range reads and writes a
 * detached styled run instead, and StyledRun hands out a copy of that run's style once it has
 * changed.
 */
using System.Linq;
using C1.Silverlight.RichTextBox.Serialization;

namespace C1.Silverlight.RichTextBox.Documents
{
	public class C1TextRange
	{
		/// <summary>
		/// Text emits this character for each symbol that is neither a string nor a tag.
		/// </summary>
		public const char ObjectReplacementCharacter = (char)0xfffc;

		/// <summary>
		/// Detached run that carries the formatting of an empty range. Runs creates it on first use
		/// and reuses it for the rest of this object's life; it is never added to any Children
		/// collection.
		/// </summary>
		private C1Run _styledRun;
		/// <summary>
		/// Becomes true after a StyleChange reaches _styledRun and stays true; StyledRun returns
		/// null until then.
		/// </summary>
		private bool _styledRunModified;

		/// <summary>
		/// Start and End are stored as passed and are not put in order. If Start is after End,
		/// Symbols yields nothing.
		/// </summary>
		public C1TextRange(C1TextPointer start, C1TextPointer end)
		{
			if (start == null)
				throw new System.ArgumentNullException("start");
			if (end == null)
				throw new System.ArgumentNullException("end");

			Start = start;
			End = end;
		}

		/// <summary>
		/// Copies only the two ends, not the styled-run state. A null range throws
		/// NullReferenceException.
		/// </summary>
		public C1TextRange(C1TextRange range)
		{
			Start = range.Start;
			End = range.End;
		}

		/// <summary>
		/// Creates an empty range at pos, whose Runs yield the styled run rather than document
		/// runs.
		/// </summary>
		public C1TextRange(C1TextPointer pos)
		{
			Start = pos;
			End = pos;
		}

		/// <summary>
		/// Offsets count positions under TextTagFilter: characters, objects and the block end
		/// tags that Text turns into '\n', so they match offsets into Text.
		/// </summary>
		public C1TextRange(C1TextElement element, int start, int length)
		{
			// End counts length further positions from Start, not from the element's start. For
			// example, start 2 and length 3 move End 3 filtered positions past Start.
			Start = element.ContentStart.GetPositionAtOffset(start, TextTagFilter);
			End = Start.GetPositionAtOffset(length, TextTagFilter);
		}

		public C1TextPointer Start { get; private set; }
		public C1TextPointer End { get; private set; }
		public bool IsEmpty	{ get { return Start == End; } }

		/// <summary>
		/// The comparisons are inclusive, so ranges that only touch at one end, or an empty range
		/// lying on a boundary, count as intersecting.
		/// </summary>
		public bool Intersects(C1TextRange range)
		{
			return (Start <= range.End && End >= range.Start);
		}

		/// <summary>
		/// Takes the later start and the earlier end. For ranges that do not intersect, the result
		/// has Start after End.
		/// </summary>
		public C1TextRange Intersection(C1TextRange range)
		{
			return new C1TextRange(Start < range.Start ? range.Start : Start,
								   End > range.End ? range.End : End);
		}

		/// <summary>
		/// For a non-empty range, yields every run that overlaps the range, including runs only
		/// partly covered at either end.
		/// </summary>
		public System.Collections.Generic.IEnumerable<C1Run> Runs
		{
			get
			{
				if (IsEmpty)
				{
					if (_styledRun == null)
					{
						// The run copies the style of the Start element and takes that element's
						// parent as its Parent, which ApplyStyle uses to compare inherited values.
						_styledRun = new C1Run
						{
							Style = new C1TextElementStyle(Start.Element.Style),
							Parent = Start.Element.Parent,
							DisableTextChange = true,
						};
						// Only StyleChange actions set the flag, and once set it is never reset by
						// this handler.
						_styledRun.TextChanged += (s, e) => _styledRunModified = _styledRunModified || (e.Action == TextChangedAction.StyleChange);
						_styledRunModified = false;
					}
					return new[] { _styledRun };
				}
				else
				{
					// Partly covered runs are returned whole. SetRunsValue calls TrimRuns first so
					// that restyling stops at the range ends.
					return Elements.Where(e => e is C1Run).Cast<C1Run>();
				}
			}
		}

		public System.Collections.Generic.IEnumerable<C1TextElement> Elements
		{
			get
			{
				// Walks forward from the Start element, stops at the first element whose content
				// starts at or after End, and keeps elements whose content ends after Start.
				// Elements that only touch the range at one end are therefore left out.
				return new[] { Start.Element }
					.Concat(Start.Element.Enumerate(LogicalDirection.Forward))
					.TakeWhile(el => el.ContentStart < End)
					.Where(el => el.ContentEnd > Start);
			}
		}

		public System.Collections.Generic.IEnumerable<C1TextElement> ContainedElements
		{
			get
			{
				// Uses the same walk as Elements but keeps only elements strictly inside the
				// range. An element whose content starts exactly at Start or ends exactly at End
				// is excluded.
				return new[] { Start.Element }
					.Concat(Start.Element.Enumerate(LogicalDirection.Forward))
					.TakeWhile(el => el.ContentStart < End)
					.Where(el => el.ContentStart > Start && el.ContentEnd < End);
			}
		}

		public System.Collections.Generic.IEnumerable<C1Block> Blocks
		{
			get
			{
				// Ends between elements, as in an element's ContentRange, count from the caret
				// inside the range: the closest one for Start, the one before for End.
				var startParents = Start.ClosestCaret.Element.GetParents();
				// Falls back to End itself when no caret position lies before it.
				var endParents = (End.IsCaretPosition ? End : End.Enumerate(LogicalDirection.Backward).FirstOrDefault(p => p.IsCaretPosition) ?? End).Element.GetParents();
				int index = -1;
				// The parent lists run from the root down. After the loop, index is the deepest
				// level where both lists share a parent and at least one side is a block.
				for (var i = 0; i < startParents.Count && i < endParents.Count; ++i)
				{
					if (startParents[i] is C1Block || endParents[i] is C1Block)
					{
						if (startParents[i].Parent == endParents[i].Parent)
							index = i;
					}
				}
				// Level 0 is the root, whose Parent is null on both sides. So index 0, like -1 for
				// no match, yields no blocks.
				if (index > 0)
				{
					var start = startParents[index];
					var end = endParents[index];
					// Takes the siblings from the start ancestor through the end ancestor, keeping
					// only blocks. For example, start index 1 and end index 3 give three children.
					return start.Parent.Children.Skip(start.Index).Take(end.Index - start.Index + 1).Where(e => e is C1Block).Cast<C1Block>();
				}
				else
				{
					return new C1Block[0];
				}
			}
		}

		public C1List List
		{
			get
			{
				// Intersect keeps the root-down order of Start's parents, so LastOrDefault is the
				// deepest list that holds both ends. The result is null when there is none.
				return Start.Element.GetParents()
					.Where(p => p is C1List)
					.Intersect(End.Element.GetParents().Where(p => p is C1List))
					.LastOrDefault() as C1List;
			}
		}

		public void TrimRuns()
		{
			var newEnd = End;
			var newStart = Start;
			if (Start.Element is C1Run)
			{
				newStart = Start.Element.Split(Start.Offset);
				// After the split, End's old offset no longer describes its place, so End is
				// recomputed from newStart as 1 + End.Offset - Start.Offset positions. For
				// example, Start 2 and End 5 put End 4 positions past newStart.
				if (End.Element == Start.Element)
				{
					newEnd = newStart.GetPositionAtOffset(1 + End.Offset - Start.Offset);
				}
			}
			// Uses newEnd, so when both ends were in one run, the second split happens at the
			// recomputed place in the new piece.
			if (newEnd.Element is C1Run)
			{
				newEnd = newEnd.Element.Split(newEnd.Offset);
			}
			// After splitting, both ends snap to caret positions, so the range covers whole runs.
			Start = newStart.ClosestCaret;
			End = newEnd.ClosestCaret;
		}

		/// <summary>
		/// Returns false only for the end tag of a block that is not the root and not the last
		/// child of the root. Text turns each such tag into '\n', and the offset constructor counts
		/// it as one.
		/// </summary>
		public static bool TextTagFilter(Tag tag)
		{
			var element = tag.Element;
			// For example, the end tag of a block that is the root's last child passes and adds no
			// newline, while the end tag of a block followed by a sibling fails and becomes '\n'.
			return !(tag is EndTag) || !(element is C1Block) || element.IsRoot || element.Parent.IsRoot && element == element.Parent.Children.Last();
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily")]
		public string Text
		{
			get
			{
				var sb = new System.Text.StringBuilder();
				foreach (var symbol in Symbols)
				{
					if (symbol is string)
						sb.Append((string)symbol);
					else if (symbol is Tag)
					{
						if (!TextTagFilter((Tag)symbol))
							sb.Append('\n');
					}
					else
						sb.Append(ObjectReplacementCharacter);
				}
				return sb.ToString();
			}
			set
			{
				// Replaces the content, then adopts the ends of the range that ReplaceText
				// returns, so this range covers the new text.
				var range = this.ReplaceText(value, null);
				Start = range.Start;
				End = range.End;
			}
		}

		public string Html
		{
			get
			{
				var converter = new HtmlFilter();
				// Serializes a copy of the range built by Fragment; the setter parses the HTML and
				// pastes it through the Fragment setter.
				return converter.ConvertFromDocument(Fragment, HtmlEncoding.StyleSheet);
			}
			set
			{
				var converter = new HtmlFilter();
				Fragment = converter.ConvertToDocument(value);
			}
		}

		public C1Document Fragment	
		{
			get
			{
				// Start's ancestors from the root down, followed by the Start element itself. The
				// first entry must be a document, otherwise the getter throws.
				var path = Start.Element.GetParents().Concat(new[] { Start.Element });
				var targetPos = path.First().ShallowClone().ContentStart;
				if (!(targetPos.Element is C1Document))
					throw new System.InvalidOperationException("Range ends are not in a document");
				// Rebuilds the chain as nested shallow copies, descending into the first child at
				// each level, so the copy starts inside the same kinds of containers as Start.
				foreach (var el in path.Skip(1))
				{
					targetPos.Element.Children.Add(el.ShallowClone());
					targetPos = targetPos.Element.Children.First().ContentStart;
				}
				var sourcePos = Start;
				while (sourcePos < End)
				{
					var tag = sourcePos.Symbol as Tag;
					if (tag != null)
					{
						// A start tag adds a shallow copy of its element. Every tag moves both
						// positions one step, which enters a newly added element or leaves the
						// current one in step with the source.
						if (tag is StartTag)
							targetPos.Element.Children.Add(tag.Element.ShallowClone());
						targetPos = targetPos.GetPositionAtOffset(1);
						sourcePos = sourcePos.GetPositionAtOffset(1);
					}
					else
					{
						// Copies the content between tags as one slice. The slice starts at
						// Start's offset only in Start's element and ends at End's offset only in
						// End's element; otherwise the whole content is taken.
						var startIdx = Start.Element == sourcePos.Element ? Start.Offset : 0;
						var endIdx = End.Element == sourcePos.Element ? End.Offset : sourcePos.Element.ContentEnd.Offset;

						targetPos.Element.SetContent(targetPos.Offset, sourcePos.Element.GetContent(startIdx, endIdx - startIdx));
						sourcePos = sourcePos.Element.ContentEnd;
						targetPos = targetPos.Element.ContentEnd;
					}
				}
				// Returns the root of the copy, which is the document cloned above.
				return targetPos.Element.Root as C1Document;
			}
			set
			{
				// The content of the range is deleted first, and the pointer Delete returns
				// becomes the insertion point.
				var targetPos = this.Delete();
				var parentTypes = targetPos.Element.GetParents().Select(e => e.GetType()).ToList();
				parentTypes.Add(targetPos.Element.GetType());
				var sourcePos = value.ContentStart;
				// Skips leading source wrappers whose type already appears on the target's path,
				// such as the source's own document, so they do not nest again.
				while (sourcePos.Symbol is StartTag && parentTypes.Contains((sourcePos.Symbol as Tag).Element.GetType()))
					sourcePos = sourcePos.GetPositionAtOffset(1);
				Start = targetPos;
				while (sourcePos != null)
				{
					var tag = sourcePos.Symbol as Tag;
					if (tag != null)
					{
						if (tag is StartTag && tag.Element is C1Block)
						{
							// Splits upward until the current element accepts this block type or
							// the root is reached, so a block pasted inside a run lands at a level
							// that can hold it.
							while (!targetPos.Element.IsRoot && !targetPos.Element.IsValidChild(tag.Element.GetType()))
								targetPos = targetPos.Element.Split(targetPos.Offset);
							// The clone gets the source block's computed style, so formatting it
							// inherited in the source is kept. The source walk then jumps to the
							// block's end, so its content is not visited again.
							var element = tag.Element.Clone();
							element.Style = tag.Element.ComputedStyle;
							targetPos.Element.Children.Insert(targetPos.Offset, element);
							targetPos = new C1TextPointer(targetPos.Element, targetPos.Offset + 1);
							sourcePos = tag.Element.ContentEnd;
						}
						// Moves past the current tag. Tags of non-block elements are skipped
						// without copying.
						sourcePos = sourcePos.GetPositionAtOffset(1);
					}
					else
					{
						if (sourcePos.Element is C1Inline)
						{
							// Content inside an inline element clones the whole element with its
							// computed style. InsertInline may return a position before Start, so
							// Start is pulled back to keep the pasted content inside the range.
							var element = sourcePos.Element.Clone() as C1Inline;
							element.Style = sourcePos.Element.ComputedStyle;
							targetPos = targetPos.InsertInline(element);
							if (targetPos < Start)
								Start = targetPos;
							targetPos = new C1TextPointer(targetPos.Element, targetPos.Offset + 1);
							sourcePos = sourcePos.Element.ContentEnd;
						}
						sourcePos = sourcePos.GetPositionAtOffset(1);
					}
				}
				// End lands just after the last inserted element.
				End = targetPos;
			}
		}

		internal System.Collections.Generic.IEnumerable<object> Symbols
		{
			get
			{
				// Yields each run's text as one substring: from Start's offset in Start's run and
				// up to End's offset in End's run. For example, "Hello" with Start 1 and End 4
				// gives "ell". Any other position, including a run's ContentEnd, yields the
				// forward symbol and advances by one.
				var position = Start;
				while (position < End)
				{
					var run = position.Element as C1Run;
					if (run != null && position != position.Element.ContentEnd)
					{
						var start = Start.Element == run ? Start.Offset : 0;
						var end = End.Element == run ? End.Offset : run.Text.Length;
						yield return run.Text.Substring(start, end - start);
						position = run.ContentEnd;
					}
					else
					{
						yield return position.GetSymbol(LogicalDirection.Forward);
						position = position.GetPositionAtOffset(1);
					}
				}
			}
		}

		/// <summary>
		/// For the Nullable struct properties, the getter returns null when the runs disagree, and
		/// the setter does nothing when given null.
		/// </summary>
		public System.Nullable<System.Windows.FontWeight> FontWeight
		{
			get { return GetRunsValue(r => r.FontWeight); }
			set { SetRunsValue(C1TextElement.FontWeightProperty, value); }
		}

		public System.Nullable<System.Windows.FontStyle> FontStyle
		{
			get { return GetRunsValue(r => r.FontStyle); }
			set { SetRunsValue(C1TextElement.FontStyleProperty, value); }
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
		public C1TextDecorationCollection TextDecorations
		{
			get { return GetRunsNullableValue(r => r.TextDecorations); }
			set { SetRunsValue(C1TextElement.TextDecorationsProperty, value); }
		}

		/// <summary>
		/// Reads and writes the blocks from Blocks rather than the runs.
		/// </summary>
		public System.Nullable<C1TextAlignment> TextAlignment
		{
			get { return GetBlocksValue(r => r.TextAlignment); }
			set { SetBlocksValue(C1Block.TextAlignmentProperty, value); }
		}

		public System.Nullable<C1VerticalAlignment> InlineAlignment
		{
			get { return GetRunsValue(r => r.VerticalAlignment); }
			set { SetRunsValue(C1TextElement.VerticalAlignmentProperty, value); }
		}

		public System.Windows.Media.FontFamily FontFamily
		{
			get { return GetRunsNullableValue(r => r.FontFamily); }
			set { SetRunsValue(C1TextElement.FontFamilyProperty, value); }
		}

		public double? FontSize
		{
			get { return GetRunsValue(r => r.FontSize); }
			set { SetRunsValue(C1TextElement.FontSizeProperty, value); }
		}

		public System.Windows.Media.Brush InlineBackground
		{
			get
			{
				return GetRunsNullableValue(r => r.Background);
			}
			set
			{
				SetRunsValue(C1TextElement.BackgroundProperty, value);
			}
		}

		/// <summary>
		/// Uses the same BackgroundProperty as InlineBackground, but applied to blocks instead of
		/// runs.
		/// </summary>
		public System.Windows.Media.Brush BlockBackground
		{
			get { return GetBlocksNullableValue(r => r.Background); }
			set { SetBlocksValue(C1TextElement.BackgroundProperty, value); }
		}
		
		public System.Windows.Media.Brush BorderBrush
		{
			get { return GetBlocksNullableValue(r => r.BorderBrush); }
			set { SetBlocksValue(C1TextElement.BorderBrushProperty, value); }
		}

		public System.Windows.Media.Brush Foreground
		{
			get { return GetRunsNullableValue(r => r.Foreground); }
			set { SetRunsValue(C1TextElement.ForegroundProperty, value); }
		}

		/// <summary>
		/// On read, a side is NaN where the blocks differ; on write, a NaN side leaves each block's
		/// side unchanged.
		/// </summary>
		public System.Windows.Thickness Margin
		{
			get { return GetThickness(b => b.Margin); }
			set { SetThickness(C1TextElement.MarginProperty, value); }
		}

		public System.Windows.Thickness Padding
		{
			get { return GetThickness(b => b.Padding); }
			set { SetThickness(C1TextElement.PaddingProperty, value); }
		}

		public System.Windows.Thickness BorderThickness
		{
			get { return GetThickness(b => b.BorderThickness); }
			set { SetThickness(C1TextElement.BorderThicknessProperty, value); }
		}

		public void ToLowercase()
		{
			this.TextTransform((C1TextPointer p, char c) => char.ToLower(c, System.Globalization.CultureInfo.CurrentCulture));
		}

		public void ToUppercase()
		{
			this.TextTransform((C1TextPointer p, char c) => char.ToUpper(c, System.Globalization.CultureInfo.CurrentCulture));
		}

		public void ToggleCase()
		{
			// char.IsUpper uses no culture, while the conversions use the current culture.
			this.TextTransform((C1TextPointer p, char c) => char.IsUpper(c) ? char.ToLower(c, System.Globalization.CultureInfo.CurrentCulture) : char.ToUpper(c, System.Globalization.CultureInfo.CurrentCulture));
		}

		public void CapitalizeWords()
		{
			// Uppercases characters at positions where IsWordStart holds and lowercases all
			// others.
			this.TextTransform((C1TextPointer p, char c) => p.IsWordStart ? char.ToUpper(c, System.Globalization.CultureInfo.CurrentCulture) : char.ToLower(c, System.Globalization.CultureInfo.CurrentCulture));
		}

		// helper functions
		#region Helpers

		internal int Distance
		{
			get 
			{
				return End.DistanceTo(Start);
			}
		}

		internal C1Run StyledRun
		{
			get 
			{
				// Returns a new run holding a copy of the styled run's style, only after a style
				// change reached it. The result is null for a range that never created the styled
				// run.
				if (!_styledRunModified || _styledRun == null)
					return null;

				return new C1Run { Style = new C1TextElementStyle(_styledRun.Style) };
			}
		}
		
		public override bool Equals(object obj)
		{
			var range = obj as C1TextRange;
			// Equality compares the two ends through operator ==, and GetHashCode combines the
			// same two ends.
			return (object)range != null && range == this;
		}

		public static bool operator ==(C1TextRange range1, C1TextRange range2)
		{
			// The casts to object keep the null checks from calling this operator again.
			return ReferenceEquals(range1, range2) ||
				(
				(object)range1 != null &&
				(object)range2 != null && 
				range1.Start == range2.Start &&
				range1.End == range2.End
				);
		}

		public static bool operator !=(C1TextRange range1, C1TextRange range2)
		{
			return !(range1 == range2);
		}

		public override int GetHashCode()
		{
			return Start.GetHashCode() ^ End.GetHashCode();
		}

		private static T GetNullableValue<T>(System.Func<C1TextElement, T> getValue, System.Collections.Generic.IEnumerable<C1TextElement> elements) where T : class
		{
			// Returns the value shared by all elements, or null when there are none or any value
			// differs by object.Equals. For example, bold, bold and normal give null.
			var first = elements.FirstOrDefault();
			if (first == null)
				return null;
			var value = getValue(first);
			foreach (var el in elements)
			{
				if (!object.Equals(getValue(el), value))
					return null;
			}
			return value;
		}

		private T GetRunsNullableValue<T>(System.Func<C1TextElement, T> getValue) where T : class
		{
			return GetNullableValue(getValue, Runs.Cast<C1TextElement>());
		}

		private System.Nullable<T> GetRunsValue<T>(System.Func<C1TextElement, T> getValue) where T : struct
		{
			// Boxes struct values so they reuse the class-based comparison; a null result becomes
			// a Nullable without a value.
			return (System.Nullable<T>)GetRunsNullableValue<object>(el => getValue(el));
		}

		private void SetRunsValue<T>(StyleProperty property, T value)
		{
			// Trimming limits restyling to the covered text. An empty range skips trimming and
			// styles only its detached run through Runs.
			if (!IsEmpty)
				TrimRuns();
			// Styles list items on each element's ancestor path first, then the runs. A list item
			// can be yielded once per element inside it; on later visits ApplyStyle finds the
			// value already set and does nothing.
			ApplyStyle(property, value, Elements.SelectMany(el =>
			{
				var par = el.GetParents();
				par.Add(el);
				var list = new System.Collections.Generic.List<C1TextElement>();
				foreach (var p in par)
				{
					if (p is C1ListItem)
					{
						// List items count only when the range covers them fully, tags aside. Their
						// style is set too, so list markers follow the text.
						if (p.ContentStart < Start && System.Math.Abs(p.ContentStart.GetOffsetToPosition(Start, tag => true)) != 0)
							continue;
						if (p.ContentEnd > End && System.Math.Abs(p.ContentEnd.GetOffsetToPosition(End, tag => true)) != 0)
							continue;
						list.Add(p);
					}
				}
				return list;
			}));
			ApplyStyle(property, value, Runs);
		}

		private void SetRunsValue<T>(StyleProperty property, System.Nullable<T> value) where T : struct
		{
			if (value.HasValue)
				SetRunsValue(property, value.Value);
		}

		private T GetBlocksNullableValue<T>(System.Func<C1Block, T> getValue) where T : class
		{
			return GetNullableValue(el => getValue(el as C1Block), Blocks.Cast<C1TextElement>());
		}

		private System.Nullable<T> GetBlocksValue<T>(System.Func<C1Block, T> getValue) where T : struct
		{
			return (System.Nullable<T>)GetBlocksNullableValue<object>(el => getValue(el));
		}

		private void SetBlocksValue<T>(StyleProperty property, T value)
		{
			// Does not call TrimRuns, so blocks only partly inside the range are restyled whole.
			ApplyStyle(property, value, Blocks);
		}

		private void SetBlocksValue<T>(StyleProperty property, System.Nullable<T> value) where T : struct
		{
			if (value.HasValue)
				SetBlocksValue(property, value.Value);
		}

		private static void ApplyStyle<E, T>(StyleProperty property, T value, System.Collections.Generic.IEnumerable<E> elements) where E : C1TextElement
		{
			object inherited;
			foreach (var el in elements)
			{
				// A local value is cleared when it differs from the target, the property inherits,
				// and the parent already resolves to the target, so the element inherits it.
				// Otherwise a value is set only when the resolved value differs. For example, a
				// run with a local red inside a parent resolving to black, set to black, loses its
				// local value.
				if (el.Style.TryGetValue(property, out inherited) && !object.Equals(inherited, value) && property.Inherited && el.Parent != null && object.Equals(el.Parent.GetValue<T>(property), value))
					el.ClearValue(property);
				else if (!object.Equals(el.GetValue<T>(property), value))
					el.SetValue(property, value);
			}
		}

		private void TextTransform(System.Func<C1TextPointer, char, char> transform)
		{
			foreach (var run in Runs)
			{
				// Clips each run to the range. The transform gets the pointer as well as the
				// character, so it can check word starts.
				var runStart = run.ContentStart < Start ? Start : run.ContentStart;
				var runEnd = run.ContentEnd > End ? End : run.ContentEnd;
				var sb = new System.Text.StringBuilder();
				for (var pos = runStart; pos < runEnd; pos = pos.GetPositionAtOffset(1))
					sb.Append(transform(pos, run.Text[pos.Offset]));
				// The text is replaced through Insert and Remove, so the change goes through the
				// run's text-change path; inserting first keeps the range's end after the new text.
				run.Insert(runStart.Offset, sb.ToString());
				run.Remove(runStart.Offset + sb.Length, sb.Length);
			}
		}

		private System.Windows.Thickness GetThickness(System.Func<C1Block, System.Windows.Thickness> getValue)
		{
			var block = Blocks.FirstOrDefault();
			// Starts from the first block's thickness, or all zeros when there are no blocks.
			var result = block != null ? getValue(block) : default(System.Windows.Thickness);
			foreach (var el in Blocks)
			{
				var t = getValue(el);
				// A side set to NaN never compares equal again, so once blocks differ on that side
				// it stays NaN.
				if (t.Left != result.Left)
					result.Left = double.NaN;
				if (t.Right != result.Right)
					result.Right = double.NaN;
				if (t.Top != result.Top)
					result.Top = double.NaN;
				if (t.Bottom != result.Bottom)
					result.Bottom = double.NaN;
			}
			return result;
		}

		private void SetThickness(StyleProperty property, System.Windows.Thickness value)
		{
			foreach (var block in Blocks)
			{
				var current = block.GetValue<System.Windows.Thickness>(property);
				if (!double.IsNaN(value.Left))
					current.Left = value.Left;
				if (!double.IsNaN(value.Right))
					current.Right = value.Right;
				if (!double.IsNaN(value.Top))
					current.Top = value.Top;
				if (!double.IsNaN(value.Bottom))
					current.Bottom = value.Bottom;
				// Writes only when a side actually changed, so blocks that already match get no
				// SetValue.
				if (current != block.GetValue<System.Windows.Thickness>(property))
					block.SetValue(property, current);
			}
		}
		#endregion
	}
}
