namespace DrasaFen.Ionic.Zlib
{
	/// <summary>Describes the strategy used by the compression algorithm.</summary>
	public enum CompressionStrategy
	{
		/// <summary>The default strategy for compression.</summary>
		Default = 0,
		/// <summary>
		/// A strategy to filter the data, useful for data produced by a filter (such as PNG compression).
		/// </summary>
		Filtered = 1,
		/// <summary>
		/// The default strategy, limited to Huffman encoding.
		/// </summary>
		HuffmanOnly = 2,
	}

}
