/*
 * Internal three-way deflate flavor choice; members take default values 0, 1 and 2.
 */
namespace DrasaFen.Ionic.Zlib
{
	enum DeflateFlavor
	{
		Store,
		Fast,
		Slow
	}
}
