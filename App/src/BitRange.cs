/*
 * Turns a bit length taken from a ServerPair's primary part into two byte counts, and uses the end
 * count to zero-pad a BufferSegment into a result buffer. Initialize must run first, since the
 * other members read the fields it sets.
 */
using System;

internal sealed class BitRange {
   private ServerPair m_PkCmn;
   private int m_LengthLength;
   private int m_nAddLength;
   private int m_nAddLengthNeg;

   public void Initialize(Boolean bAddLength, ServerPair pCmn) {
      this.m_PkCmn = pCmn;
      this.m_LengthLength = this.m_PkCmn.GetPrimary().jug();
      // For a length of 1024 with bAddLength true, start is 1023/8 = 127 and end is 1031/8 = 128;
      // false swaps them.
      this.Init_0(AddLength(this.m_LengthLength, bAddLength));
      this.Init_1(AddLengthNeg(this.m_LengthLength, bAddLength));
   }

   public int GetStartIndex() {
      return this.m_nAddLength;
   }

   private void Init_0(int nSize) {
      this.m_nAddLength = nSize;
   }

   public int GetEndIndex() {
      return this.m_nAddLengthNeg;
   }

   private void Init_1(int nSize) {
      this.m_nAddLengthNeg = nSize;
   }

   private static int AddLength(int n, Boolean f) {
      return (f) ? (n - 1) / 8 : (n + 7) / 8;
   }

   private static int AddLengthNeg(int n, Boolean f) {
      return (f) ? (n + 7) / 8 : (n - 1) / 8;
   }
   public BufferSegment CreateSegment(byte[] byteData, int nStart, int nLen) {
      return new BufferSegment(1, byteData, nStart, nLen);
   }

   public int ClearAndFill(BufferSegment pk, byte[] arrResult, int nCurByteIndex) {
      // Clears end-index minus pk.cdb() bytes from the current position, then hands the advanced
      // position to pk.ccy; the end index is returned, not that position.
      int nLengthNeg = this.GetEndIndex() - pk.cdb();
      Array.Clear(arrResult, nCurByteIndex, nLengthNeg);
      nCurByteIndex += nLengthNeg;
      pk.ccy(arrResult, nCurByteIndex);

      return this.GetEndIndex();
   }

   public BufferSegment Combine(BufferSegment pkN) {
      return pkN.ccy(this.m_PkCmn.GetSecondary(), this.m_PkCmn.GetPrimary());
   }
}
