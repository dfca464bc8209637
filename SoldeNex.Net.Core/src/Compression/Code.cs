/*
 * Byte-sized codes for compressed packet streams: every value fits in one byte, and all codes
 * except None and OrNew lie between 128 and 249.
 */
using System;

namespace SoldeNex.Net.Core.Compression
{
	/// <summary>
	/// Codes used in compressed packet streams.
	/// </summary>
	public enum Code
	{
		None = 0,
		String = 128,
		StringSpace = 129,
		QuotedString = 130,
		OpeningTag = 131,
		FullOpeningTag = 132,
		FullClosingTag = 133,
		AttributeEquals = 134,
		SpaceAttributeEquals = 135,
		Numeric = 136,
		QuotedNumeric = 137,
		/// <summary>
		/// NewLine through NewLine15Tab are consecutive, so the tab count is the code minus 144;
		/// for example, NewLine3Tab is 147 - 144 = 3.
		/// </summary>
		NewLine = 144,
		NewLine1Tab = 145,
		NewLine2Tab = 146,
		NewLine3Tab = 147,
		NewLine4Tab = 148,
		NewLine5Tab = 149,
		NewLine6Tab = 150,
		NewLine7Tab = 151,
		NewLine8Tab = 152,
		NewLine9Tab = 153,
		NewLine10Tab = 154,
		NewLine11Tab = 155,
		NewLine12Tab = 156,
		NewLine13Tab = 157,
		NewLine14Tab = 158,
		NewLine15Tab = 159,
		/// <summary>
		/// Utf through Utf16Chars run consecutively from 160 to 175; for example, Utf5Chars is 164
		/// = 160 + 4.
		/// </summary>
		Utf = 160,
		Utf2Chars = 161,
		Utf3Chars = 162,
		Utf4Chars = 163,
		Utf5Chars = 164,
		Utf6Chars = 165,
		Utf7Chars = 166,
		Utf8Chars = 167,
		Utf9Chars = 168,
		Utf10Chars = 169,
		Utf11Chars = 170,
		Utf12Chars = 171,
		Utf13Chars = 172,
		Utf14Chars = 173,
		Utf15Chars = 174,
		Utf16Chars = 175,
		SpaceAttributeIdEquals = 176,
		SpaceAttributeNameEquals = 177,
		ClosingTag = 178,
		SpaceClosingTag = 179,
		EntityLT = 180,
		EntityGT = 181,
		EntityAmp = 182,
		EntityQuote = 183,
		QuotedHttpXmlSchemaInstance = 192,
		QuotedHttpXmlSchema = 193,
		NewString = 240,
		NewStringSpace = 241,
		NewQuotedString = 242,
		NewOpeningTag = 243,
		NewFullOpeningTag = 244,
		NewFullClosingTag = 245,
		NewAttributeEquals = 246,
		NewSpaceAttributeEquals = 247,
		NewNumeric = 248,
		NewQuotedNumeric = 249,
		/// <summary>
		/// 112 is the gap between each New code and its base code; for example, NewString 240 =
		/// String 128 + 112.
		/// </summary>
		OrNew = 112
	}
}
