/*
 * Parses GS1 element strings into an ordered list of elements keyed by AI, lets callers read, set
 * and remove values by AI object or code, and renders the list back in bracketed text. Raw input
 * lets fixed-length values run straight into the next code, while variable-length values end at a
 * group separator (0x1D, optionally also '%'). Bracketed input encloses each code in parentheses.
 * Every element, parsed or set, passes through AddElement, which checks code and value lengths
 * against AI.All and replaces any earlier element with the same code. ToString caches its text,
 * and AddElement and indexer removals clear that cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BraroLin.DraleRa.NetworkConnector.Util
{
    public class GS1 : IEnumerable<GS1.Element>
    {
        #region Constants

        private static class Consts
        {
            /// <summary>
            /// ASCII group separator 0x1D. It ends variable-length values, and one trailing
            /// occurrence is also trimmed from bracketed values.
            /// </summary>
            internal static readonly char SeparatorChar = '\x1D';
            /// <summary>
            /// Counts as a separator only when parsing is called with allowAlternateSeparator true.
            /// </summary>
            internal static readonly char AlternateSeparatorChar = '%';
        }

        #endregion

        #region Elements

        public class Element
        {
            public AI AI { get; private set; }
            public string AICode { get; private set; }
            public string Value { get; private set; }

            public int Serial { get; private set; }
            public int DecimalPosition { get; private set; }

            public Element(AI ai, string aiCode, string value)
            {
                AI = ai;
                AICode = aiCode;
                Value = value;

                // For an AI with an extra digit, the code's last character becomes a number: a
                // code ending in '3' gives 3 ('3' - '0') as DecimalPosition or Serial. With no AI,
                // both stay 0.
                if (ai != null)
                    switch (ai.ExtraDigit)
                    {
                        case AI.ExtraDigitType.Point:
                            DecimalPosition = aiCode[aiCode.Length - 1] - '0';
                            break;
                        case AI.ExtraDigitType.Serial:
                            Serial = aiCode[aiCode.Length - 1] - '0';
                            break;
                    }
            }
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// _elements is the only store of elements, and _text is a render cache that is null
        /// whenever it is stale.
        /// </summary>
        private List<Element> _elements;
        private string _text;

        #endregion

        #region Constructors

        public GS1()
        {
            _elements = new List<Element>();
        }

        #endregion

        #region Exception

        /// <summary>
        /// Uses only the 0x1D separator and throws ArgumentException on any parse error.
        /// </summary>
        public static GS1 Parse(string barcode)
        {
            return Parse(barcode, false);
        }
        #endregion
        public static string Parse2String(string barcode)
        {
            string ret = "";
            // For example, elements with codes 01, 21 and 10 yield the 01 code and value, then the
            // 21 code and value, joined with no brackets or separators. Invalid input makes Parse
            // throw.
            foreach(GS1.Element el in GS1.Parse(barcode))
            {
                // Non-short-circuit '|' is harmless here because both sides are plain comparisons.
                // An element read without a known AI has no code and is skipped.
                if ("01".Equals(el.AICode) | "21".Equals(el.AICode))
                {
                    ret += el.AICode + el.Value;
                }
            }
            return ret;
        }
        #region Exception

        /// <summary>
        /// Turns the private TryParse's error message into an ArgumentException naming the barcode
        /// parameter.
        /// </summary>
        public static GS1 Parse(string barcode, bool allowAlternateSeparator)
        {
            string errorMessage;
            GS1 gs1;
            if (!TryParse(barcode, allowAlternateSeparator, out gs1, out errorMessage))
            {
                throw new ArgumentException(errorMessage, "barcode");
            }

            return gs1;
        }

        #endregion

        /// <summary>
        /// Non-throwing form: the error text is discarded, and gs1 is null on failure.
        /// </summary>
        public static bool TryParse(string barcode, out GS1 gs1)
        {
            return TryParse(barcode, false, out gs1);
        }

        public static bool TryParse(string barcode, bool allowAlternateSeparator, out GS1 gs1)
        {
            string errorMessage;
            return TryParse(barcode, allowAlternateSeparator, out gs1, out errorMessage);
        }

        #region Indexers

        public string this[AI ai]
        {
            get
            {
                // Several elements can share one AI when their codes differ in the extra digit;
                // the first in list order is returned, or null if there is none.
                Element element = _elements.Find(delegate(Element x) { return x.AI == ai; });
                return element == null ? null : element.Value;
            }
            set
            {
                // A non-null value goes in at its sorted place via index -1. AIs needing an extra
                // digit are refused because this indexer cannot supply the digit. Null removes
                // every element with that AI.
                if (value != null)
                {
                    if (ai.ExtraDigit != AI.ExtraDigitType.None)
                    {
                        throw new ArgumentException(string.Format(
                            "Для AI {0} требуется дополнительная цифра.",
                            ai.AICode));
                    }

                    AddElement(-1, ai, ai.AICode, value);
                }
                else
                {
                    _elements.RemoveAll(delegate(Element x) { return x.AI == ai; });
                    _text = null;
                }
            }
        }

        public string this[string aiCode]
        {
            get
            {
                Element element = _elements.Find(delegate(Element x) { return x.AICode == aiCode; });
                return element == null ? null : element.Value;
            }
            set
            {
                if (value != null)
                {
                    // Passing a null AI lets AddElement resolve the code itself, including codes
                    // that carry an extra digit.
                    AddElement(-1, null, aiCode, value);
                }
                else
                {
                    _elements.RemoveAll(delegate(Element x) { return x.AICode == aiCode; });
                    _text = null;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The rendered text is cached. Every AddElement and every removal through an indexer clears
        /// it so that the next call rebuilds it.
        /// </summary>
        public override string ToString()
        {
            if (_text == null)
            {
                RenderBarcode();
            }

            return _text;
        }

        #endregion

        #region IEnumerable<Element> Members

        public IEnumerator<Element> GetEnumerator()
        {
            return _elements.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _elements.GetEnumerator();
        }

        #endregion

        #region Static Methods

        private static bool TryParse(string barcode, bool allowAlternateSeparator, out GS1 gs1, out string errorMessage)
        {
            errorMessage = null;
            gs1 = null;

            // Null or empty input fails immediately, leaving gs1 null.
            if (string.IsNullOrEmpty(barcode))
            {
                errorMessage = "Пустой штрихкод не может быть разобран как GS1.";
                return false;
            }

            // A leading '(' selects the bracketed form, and the separator flag is then ignored.
            if (barcode.StartsWith("("))
            {
                return TryParseHri(barcode, out gs1, out errorMessage);
            }

            char[] separators = allowAlternateSeparator ?
                    (new char[] { Consts.SeparatorChar, Consts.AlternateSeparatorChar }) :
                    (new char[] { Consts.SeparatorChar });

            GS1 newGs1 = new GS1();

            for (int pos = 0; pos < barcode.Length; )
            {
                AI ai = null;

                // Prefixes are tried from shortest to longest allowed length, and the first one
                // found in AI.All wins. The cap keeps Substring inside the input.
                int maxAILength = Math.Min(barcode.Length - pos, AI.MaxAICodeLength);

                for (int aiLength = AI.MinAICodeLength; aiLength <= maxAILength; aiLength++)
                {
                    if (AI.All.TryGetValue(barcode.Substring(pos, aiLength), out ai))
                    {
                        break;
                    }
                }

                string aicode = null;
                if (ai != null)
                {
                    // The reported error covers both a code running past the end and a non-digit
                    // in its last position.
                    if (pos + ai.AICodeLength > barcode.Length || !char.IsDigit(barcode[pos + ai.AICodeLength - 1]))
                    {
                        errorMessage = string.Format("У AI {0} отсутствует дополнительная цифра.", ai.AICode);
                        return false;
                    }

                    aicode = barcode.Substring(pos, ai.AICodeLength);
                    pos += ai.AICodeLength;
                }

                string value;

                // An unmatched prefix or a separator-required AI takes text up to the next
                // separator or the end. If no AI matches at position 0 and no separator exists
                // anywhere, the input is rejected; otherwise an unmatched stretch becomes an
                // element with a null code.
                if (ai == null || ai.SeparatorRequired)
                {
                    int fnc1Pos = barcode.IndexOfAny(separators, pos);
                    if (fnc1Pos < 0)
                    {
                        if (ai == null && pos == 0)
                        {
                            errorMessage = "Штрихкод не содержит предопределённых AI.";
                            return false;
                        }

                        fnc1Pos = barcode.Length;
                    }

                    int length = fnc1Pos - pos;
                    value = barcode.Substring(pos, length);
                    // Skips the value and its separator; at the end of input this lands one past
                    // Length, which just ends the loop.
                    pos += length + 1;
                }
                else
                {
                    // Takes exactly MinDataLength characters, or fewer if the input ends early, in
                    // which case AddElement rejects the short value.
                    value = barcode.Substring(pos, Math.Min(ai.MinDataLength, barcode.Length - pos));

                    if (value.IndexOfAny(separators) >= 0)
                    {
                        errorMessage = string.Format("Значение AI {0} содержит символ-разделитель, что запрещено для AI постоянной длины.", aicode);
                        return false;
                    }

                    pos += ai.MinDataLength;

                    // A separator directly after a fixed-length value is tolerated and skipped.
                    if (pos < barcode.Length && Array.IndexOf(separators, barcode[pos]) >= 0)
                    {
                        ++pos;
                    }
                }

                // Parsed elements are appended at the current count, keeping input order rather
                // than AI order.
                if (!newGs1.AddElement(newGs1._elements.Count, ai, aicode, value, out errorMessage))
                {
                    return false;
                }
            }

            gs1 = newGs1;

            return true;
        }

        private static bool TryParseHri(string barcode, out GS1 gs1, out string errorMessage)
        {
            errorMessage = null;
            gs1 = null;

            if (string.IsNullOrEmpty(barcode) || !barcode.StartsWith("("))
            {
                errorMessage = "Штрихкод не является штрихкодом GS1 в формате HRI.";
                return false;
            }

            GS1 newGs1 = new GS1();

            for (int pos = 0; pos < barcode.Length; )
            {
                int aiEndPos = barcode.IndexOf(')', pos);
                if (aiEndPos < 0)
                {
                    errorMessage = string.Format("Отсутствует закрывающая скобка для AI в позиции {0}.", pos);
                    return false;
                }

                // Text between the brackets is the code, so (01)ABC(21)X gives codes 01 and 21
                // with values ABC and X. A value cannot hold '(' because that starts the next
                // element.
                string aicode = barcode.Substring(pos + 1, aiEndPos - pos - 1);

                int separatorPos = barcode.IndexOf('(', aiEndPos);
                if (separatorPos < 0)
                {
                    separatorPos = barcode.Length;
                }

                string value = barcode.Substring(aiEndPos + 1, separatorPos - aiEndPos - 1);
                pos = separatorPos;

                // Only one trailing separator is dropped, and only when it sits just before the
                // next bracket or the end.
                if (value.Length > 0 && value[value.Length - 1] == Consts.SeparatorChar)
                {
                    value = value.Substring(0, value.Length - 1);
                }

                if (!newGs1.AddElement(newGs1._elements.Count, null, aicode, value, out errorMessage))
                {
                    return false;
                }
            }

            gs1 = newGs1;

            return true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Throwing wrapper used by the indexers, so setter errors surface as ArgumentException.
        /// </summary>
        private void AddElement(int index, AI ai, string aiCode, string value)
        {
            string errorMessage;
            if (!AddElement(index, ai, aiCode, value, out errorMessage))
            {
                throw new ArgumentException(errorMessage);
            }
        }

        private bool AddElement(int index, AI ai, string aiCode, string value, out string errorMessage)
        {
            errorMessage = null;

            // The cache is cleared before validation, so even a rejected value leaves ToString to
            // re-render.
            _text = null;

            if (aiCode != null)
            {
                if (ai == null)
                {
                    // The code is looked up whole first, and such a match must not need an extra
                    // digit. Next, the code minus its last character is tried, which must need one
                    // and end in a digit. A code matching neither is accepted without an AI if it
                    // is non-empty and all digits.
                    if (AI.All.TryGetValue(aiCode, out ai))
                    {
                        if (ai.ExtraDigit != AI.ExtraDigitType.None)
                        {
                            errorMessage = string.Format("Для AI {0} требуется дополнительная цифра.",
                                    ai.AICode);
                            return false;
                        }
                    }
                    else if (aiCode.Length > 1 && AI.All.TryGetValue(aiCode.Substring(0, aiCode.Length - 1), out ai))
                    {
                        if (ai.ExtraDigit == AI.ExtraDigitType.None)
                        {
                            errorMessage = string.Format("Для AI {0} не требуется дополнительная цифра.",
                                    ai.AICode);
                            return false;
                        }

                        if (!char.IsDigit(aiCode[aiCode.Length - 1]))
                        {
                            errorMessage = string.Format("Некорректный AI {0}.", aiCode);
                            return false;
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(aiCode))
                        {
                            errorMessage = string.Format("Указан пустой AI.", aiCode);
                            return false;
                        }

                        for (int i = 0; i < aiCode.Length; ++i)
                        {
                            if (!char.IsDigit(aiCode[i]))
                            {
                                errorMessage = string.Format("Некорректный AI {0}.", aiCode);
                                return false;
                            }
                        }
                    }
                }
            }

            if (ai != null)
            {
                // Length limits apply only when an AI is known; elements without one accept any
                // value length.
                if (value.Length < ai.MinDataLength)
                {
                    errorMessage = string.Format("Недостаточная длина значения для AI {0} ({1} символов; требуется {2}{3}).",
                            aiCode, value.Length, ai.MaxDataLength > ai.MinDataLength ? "минимум " : string.Empty, ai.MinDataLength);
                    return false;
                }

                if (value.Length > ai.MaxDataLength)
                {
                    errorMessage = string.Format("Длина значения AI {0} ({1} символов) превышает максимально допустимую ({2} символов).",
                            aiCode, value.Length, ai.MaxDataLength);
                    return false;
                }
            }

            // The old element with this code goes only after the new value has passed the length
            // checks.
            if (aiCode != null)
            {
                _elements.RemoveAll(delegate (Element x) { return x.AICode == aiCode; });
            }

            // Index -1 inserts before the first element whose AI compares greater with the >
            // operator. Elements without an AI never stop the scan, so when only those exist the
            // new element goes last.
            if (index < 0)
            {
                index = 0;

                for (; index < _elements.Count; ++index)
                {
                    if (_elements[index].AI != null && _elements[index].AI > ai)
                    {
                        break;
                    }
                }
            }

            _elements.Insert(index, new Element(ai, aiCode, value));

            return true;
        }

        private void RenderBarcode()
        {
            StringBuilder barcode = new StringBuilder();

            foreach (Element element in _elements)
            {
                // Elements with a code render as (code)value and those without render only their
                // value. No separators are emitted, giving the bracketed form that TryParseHri
                // reads.
                if (element.AICode != null)
                {
                    barcode.Append("(");
                    barcode.Append(element.AICode);
                    barcode.Append(")");
                }

                barcode.Append(element.Value);
            }

            _text = barcode.ToString();
        }

        #endregion
    }
}
