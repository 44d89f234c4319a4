/// <summary>
/// Combines the hashes of an email message's attachment array, HTML flag, body, subject, Bcc, Cc
/// and recipient strings into one int. Each step folds the next value into the running total with
/// shifts and a fixed constant, so field order matters. Null strings count as 0.
/// </summary>
internal static class EmailMsgHashing
{
    internal static int ComputeHashCode(global::System.Collections.IEqualityComparer comparer, global::Morph.Engine.Email.EmailMsg msg, global::Microsoft.FSharp.Core.Unit unit)
    {
        // Seed is 0, so the first step reduces to the constant plus the attachment hash, since
        // both shifts of 0 are 0.
        int num = 0;
        // The attachment array is hashed through the supplied comparer rather than by reference,
        // so equal element contents give equal hashes.
        num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Morph.Engine.Email.EmailAttachment[]>(comparer, msg.AttachmentList) + ((num << 6) + (num >> 2)));
        // The flag contributes 1 when true and 0 when false; all other inputs equal, the two
        // results differ.
        num = -1640531527 + ((msg.IsBodyHtmlValue ? 1 : 0) + ((num << 6) + (num >> 2)));
        string text = msg.BodyValue;
        int valueHash1;
        // A null body gives the same contribution as any other null string field: 0.
        if (text == null)
        {
            valueHash1 = 0;
        }
        else
        {
            valueHash1 = text.GetHashCode();
        }
        num = -1640531527 + (valueHash1 + ((num << 6) + (num >> 2)));
        text = msg.SubjectValue;
        int valueHash2;
        if (text == null)
        {
            valueHash2 = 0;
        }
        else
        {
            valueHash2 = text.GetHashCode();
        }
        num = -1640531527 + (valueHash2 + ((num << 6) + (num >> 2)));
        text = msg.BccRecipientsValue;
        int valueHash3;
        if (text == null)
        {
            valueHash3 = 0;
        }
        else
        {
            valueHash3 = text.GetHashCode();
        }
        num = -1640531527 + (valueHash3 + ((num << 6) + (num >> 2)));
        text = msg.CcRecipientsValue;
        int valueHash4;
        if (text == null)
        {
            valueHash4 = 0;
        }
        else
        {
            valueHash4 = text.GetHashCode();
        }
        num = -1640531527 + (valueHash4 + ((num << 6) + (num >> 2)));
        // Recipients are folded last; swapping any two string fields' values generally changes the
        // result because each step mixes in the prior total.
        text = msg.RecipientsValue;
        int valueHash5;
        if (text == null)
        {
            valueHash5 = 0;
        }
        else
        {
            valueHash5 = text.GetHashCode();
        }
        num = -1640531527 + (valueHash5 + ((num << 6) + (num >> 2)));
        return num;
    }
}
