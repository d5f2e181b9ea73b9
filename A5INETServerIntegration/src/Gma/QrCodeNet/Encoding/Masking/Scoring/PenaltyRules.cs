namespace Gma.QrCodeNet.Encoding.Masking.Scoring
{
    public enum PenaltyRules
    {
        /// <summary>
        /// QR Code specification is using Rule01 name for this rule. 
        /// Defines penalty score for sequences of adjacent modules in row/column with same color.
        /// Penalty is of N1+i points for each group of i (i>5) same colored modules in row/column.
        /// </summary>
        Rule01 = 1,
        /// <summary>
        /// Rules are numbered from 1, so default(PenaltyRules) names no rule.
        /// </summary>
        Rule02 = 2,
        Rule03 = 3,
        Rule04 = 4
    }
}
