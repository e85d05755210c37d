/*
 * Describes the GS1 Application Identifiers that the connector knows. Each identifier holds its
 * code, an optional extra digit and the allowed data length, from which the need for a separator
 * is derived. The instances are fixed static fields gathered into All, keyed by code. The
 * comparison operators order identifiers by code.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BraroLin.DraleRa.NetworkConnector.Util
{
    /// <summary>
    /// Идентификатор применения (AI) GS1: код, дополнительная цифра и допустимая длина значения.
    /// </summary>
    public class AI
    {
        public enum ExtraDigitType
        {
            None,
            Point,
            Serial
        }

        public string AICode { get; private set; }
        public ExtraDigitType ExtraDigit { get; private set; }
        public bool SeparatorRequired { get; private set; }
        public int MinDataLength { get; private set; }
        public int MaxDataLength { get; private set; }

        /// <summary>
        /// Длина кода вместе с дополнительной цифрой, если она есть.
        /// </summary>
        public int AICodeLength => AICode.Length + (ExtraDigit == ExtraDigitType.None ? 0 : 1);

        private AI(string aiCode, ExtraDigitType extraDigit, int minDataLength, int maxDataLength)
        {
            AICode = aiCode;
            ExtraDigit = extraDigit;
            MinDataLength = minDataLength;
            MaxDataLength = maxDataLength;
            // SeparatorRequired is true exactly when the length can vary: Batch (1 to 20) gets
            // true, Gtin (14 to 14) gets false.
            SeparatorRequired = minDataLength != maxDataLength;
        }

        public static readonly AI Gtin = new AI("01", ExtraDigitType.None, 14, 14);
        public static readonly AI Batch = new AI("10", ExtraDigitType.None, 1, 20);
        public static readonly AI ProductionDate = new AI("11", ExtraDigitType.None, 6, 6);
        public static readonly AI ExpirationDate = new AI("17", ExtraDigitType.None, 6, 6);
        public static readonly AI SerialNumber = new AI("21", ExtraDigitType.None, 1, 20);
        /// <summary>
        /// With ExtraDigitType.Point, AICodeLength is 4, the three code digits plus one, as in 3102
        /// followed by six data digits.
        /// </summary>
        public static readonly AI NetWeightKg = new AI("310", ExtraDigitType.Point, 6, 6);
        public static readonly AI VerificationKey = new AI("91", ExtraDigitType.None, 1, 90);
        public static readonly AI VerificationCode = new AI("92", ExtraDigitType.None, 1, 90);
        public static readonly AI CryptoTail = new AI("93", ExtraDigitType.None, 1, 90);

        /// <summary>
        /// Static initializers run in text order, so All must stay below the instances, or it would
        /// hold nulls and ai.AICode would throw. A duplicate code makes ToDictionary throw during
        /// type initialization.
        /// </summary>
        public static readonly Dictionary<string, AI> All = new[]
        {
            Gtin, Batch, ProductionDate, ExpirationDate, SerialNumber, NetWeightKg, VerificationKey, VerificationCode, CryptoTail
        }.ToDictionary(ai => ai.AICode);

        /// <summary>
        /// For the nine codes in All, MinAICodeLength is 2 and MaxAICodeLength is 3 (only "310" has
        /// three digits).
        /// </summary>
        public static readonly int MinAICodeLength = All.Keys.Min(code => code.Length);
        public static readonly int MaxAICodeLength = All.Keys.Max(code => code.Length);

        public static bool operator >(AI left, AI right) => Compare(left, right) > 0;

        public static bool operator <(AI left, AI right) => Compare(left, right) < 0;

        /// <summary>
        /// Ordinal comparison of the codes: "310" &gt; "21" because '3' &gt; '2'. A null AI counts
        /// as a null string, which sorts before any code.
        /// </summary>
        private static int Compare(AI left, AI right) => string.CompareOrdinal(left?.AICode, right?.AICode);
    }
}
