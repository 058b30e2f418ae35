/*
 * Turns one shared block of UTF-8 bytes into strings on demand, with one numbered accessor per
 * entry that reads a fixed byte offset and byte count. Each accessor first reads its own slot in
 * CachedStrings and returns a non-null value as is. Only a null slot sends it to DecodeAndCache,
 * which decodes the span from EncodedBytes, stores the result in that same slot and returns it.
 * Both arrays are static state shared by every accessor, and both must be assigned before the
 * first call. Slot numbers here run from 0 to 385, and a filled slot is returned without touching
 * the bytes again.
 */
using System.Text;

namespace App.Text
{
	internal partial class StringTable
	{
		/// <summary>
		/// Holds the UTF-8 bytes of every entry back to back. Each accessor reads its own span, and
		/// each span starts where the one before it ends. For example, entry 0 covers bytes 0..13,
		/// so entry 1 starts at 14. The array must be assigned before any accessor runs. A null
		/// array makes Encoding.GetString throw ArgumentNullException. The array must reach at least
		/// the end of the last span, in whichever part it is declared. A shorter array makes the
		/// later accessors throw ArgumentOutOfRangeException.
		/// </summary>
		internal static byte[] EncodedBytes;
		/// <summary>
		/// One slot per accessor, indexed by slot number, so it needs the highest slot plus one. A
		/// null slot means "not decoded yet"; any other value is returned as is. Assigning a new
		/// array empties the cache, so every entry is decoded again on its next call. Replacing
		/// EncodedBytes alone does not: entries already cached keep the text decoded from the old
		/// bytes.
		/// </summary>
		internal static string[] CachedStrings;

		/// <summary>
		/// Decodes one span and records the result, so later calls for the same slot skip the
		/// decode. index picks the cache slot. offset and count are byte positions in EncodedBytes,
		/// not character positions, so a span that holds multi-byte characters gives a string
		/// shorter than count. The method has no guard of its own. A null CachedStrings or an index
		/// at or past its Length would fail at the store, but each accessor reads that same slot
		/// first and so fails there before this method runs.
		/// </summary>
		private static string DecodeAndCache(int index, int offset, int count)
		{
			// Encoding.UTF8 replaces malformed sequences with U+FFFD instead of throwing. A span
			// that starts or ends inside a multi-byte character therefore still decodes, with
			// replacement characters at the cut. The errors that can escape here concern the
			// range: a negative offset or count, or offset + count past EncodedBytes.Length,
			// raises ArgumentOutOfRangeException. A count of 0 gives an empty, non-null string.
			string value = Encoding.UTF8.GetString(EncodedBytes, offset, count);
			// The store runs only after GetString returns, so a throw leaves the slot null and the
			// next call tries the decode again instead of caching a failure. There is no lock. Two
			// threads that miss the same slot at once each decode and each write, and the later
			// write replaces the earlier one. Both callers still get text decoded from the same
			// bytes, unless EncodedBytes was replaced in between.
			CachedStrings[index] = value;
			// Returning the local instead of reading CachedStrings[index] back gives the caller
			// the string it decoded, even if another thread has just overwritten the slot or
			// assigned a new CachedStrings array.
			return value;
		}

		/// <summary>
		/// Every accessor has the same shape: it reads slot N and, on a miss, passes that same N as
		/// the first argument to DecodeAndCache. If the two numbers ever differ, the accessor reads
		/// one slot and fills another, so it decodes again on every call. If two accessors share a
		/// slot, whichever runs first answers for both.
		/// </summary>
		public static string StringAt0()
		{
			// Slot 0 and byte offset 0 coincide only here. From entry 1 on, the slot number and
			// the offset differ; for example, slot 1 reads from byte 14. The ?? operator evaluates
			// DecodeAndCache only when the slot is null, so a cached hit costs one array read and
			// no decoding.
			return CachedStrings[0] ?? DecodeAndCache(0, 0, 14);
		}

		public static string StringAt1()
		{
			// 14 + 5 = 19, the offset where entry 2 begins. If this count changes without moving
			// every later offset, entry 1 either overlaps entry 2 or leaves bytes that no accessor
			// reads.
			return CachedStrings[1] ?? DecodeAndCache(1, 14, 5);
		}

		public static string StringAt2()
		{
			// 19 + 4 = 23 for entry 3.
			return CachedStrings[2] ?? DecodeAndCache(2, 19, 4);
		}

		public static string StringAt3()
		{
			// 23 + 8 = 31. Entries 4 and 5 both start at byte 31, because entry 4 reads no bytes.
			return CachedStrings[3] ?? DecodeAndCache(3, 23, 8);
		}

		public static string StringAt4()
		{
			// With a count of 0, GetString returns an empty string without reading a byte. That
			// string is not null, so it is cached like any other, and later calls return it from
			// slot 4 without calling DecodeAndCache again. The range check still requires offset
			// 31 to be no greater than EncodedBytes.Length.
			return CachedStrings[4] ?? DecodeAndCache(4, 31, 0);
		}

		public static string StringAt5()
		{
			// Shares offset 31 with entry 4. 31 + 27 = 58, where entry 6 starts.
			return CachedStrings[5] ?? DecodeAndCache(5, 31, 27);
		}

		public static string StringAt6()
		{
			// 58 + 12 = 70 for entry 7.
			return CachedStrings[6] ?? DecodeAndCache(6, 58, 12);
		}

		public static string StringAt7()
		{
			// 70 + 45 = 115, the offset entry 8 uses.
			return CachedStrings[7] ?? DecodeAndCache(7, 70, 45);
		}

		public static string StringAt8()
		{
			return CachedStrings[8] ?? DecodeAndCache(8, 115, 17);
		}

		public static string StringAt9()
		{
			// A single byte always decodes to a one-character string, because an ASCII byte maps
			// to itself and any other lone byte becomes U+FFFD. 132 + 1 = 133 for entry 10.
			return CachedStrings[9] ?? DecodeAndCache(9, 132, 1);
		}

		public static string StringAt10()
		{
			return CachedStrings[10] ?? DecodeAndCache(10, 133, 19);
		}

		public static string StringAt11()
		{
			// Entries 11 and 12 both read 2 bytes: 152 + 2 = 154 and 154 + 2 = 156, the start of
			// entry 13.
			return CachedStrings[11] ?? DecodeAndCache(11, 152, 2);
		}

		public static string StringAt12()
		{
			return CachedStrings[12] ?? DecodeAndCache(12, 154, 2);
		}

		public static string StringAt13()
		{
			// 156 + 28 = 184 for entry 14.
			return CachedStrings[13] ?? DecodeAndCache(13, 156, 28);
		}

		public static string StringAt14()
		{
			return CachedStrings[14] ?? DecodeAndCache(14, 184, 6);
		}

		public static string StringAt15()
		{
			return CachedStrings[15] ?? DecodeAndCache(15, 190, 21);
		}

		public static string StringAt16()
		{
			// 211 + 43 = 254, where entry 17 begins.
			return CachedStrings[16] ?? DecodeAndCache(16, 211, 43);
		}

		public static string StringAt17()
		{
			return CachedStrings[17] ?? DecodeAndCache(17, 254, 18);
		}

		public static string StringAt18()
		{
			return CachedStrings[18] ?? DecodeAndCache(18, 272, 6);
		}

		public static string StringAt19()
		{
			// 278 + 64 = 342, the offset of entry 20.
			return CachedStrings[19] ?? DecodeAndCache(19, 278, 64);
		}

		public static string StringAt20()
		{
			return CachedStrings[20] ?? DecodeAndCache(20, 342, 9);
		}

		public static string StringAt21()
		{
			return CachedStrings[21] ?? DecodeAndCache(21, 351, 4);
		}

		public static string StringAt22()
		{
			return CachedStrings[22] ?? DecodeAndCache(22, 355, 7);
		}

		public static string StringAt23()
		{
			return CachedStrings[23] ?? DecodeAndCache(23, 362, 6);
		}

		public static string StringAt24()
		{
			return CachedStrings[24] ?? DecodeAndCache(24, 368, 8);
		}

		public static string StringAt25()
		{
			// Entries 25 and 26 each read one byte, at 376 and at 377, and entry 27 picks up at
			// 378.
			return CachedStrings[25] ?? DecodeAndCache(25, 376, 1);
		}

		public static string StringAt26()
		{
			return CachedStrings[26] ?? DecodeAndCache(26, 377, 1);
		}

		public static string StringAt27()
		{
			return CachedStrings[27] ?? DecodeAndCache(27, 378, 11);
		}

		public static string StringAt28()
		{
			return CachedStrings[28] ?? DecodeAndCache(28, 389, 2);
		}

		public static string StringAt29()
		{
			return CachedStrings[29] ?? DecodeAndCache(29, 391, 17);
		}

		public static string StringAt30()
		{
			// 408 + 1 = 409 for entry 31.
			return CachedStrings[30] ?? DecodeAndCache(30, 408, 1);
		}

		public static string StringAt31()
		{
			return CachedStrings[31] ?? DecodeAndCache(31, 409, 19);
		}

		public static string StringAt32()
		{
			return CachedStrings[32] ?? DecodeAndCache(32, 428, 20);
		}

		public static string StringAt33()
		{
			return CachedStrings[33] ?? DecodeAndCache(33, 448, 21);
		}

		public static string StringAt34()
		{
			return CachedStrings[34] ?? DecodeAndCache(34, 469, 18);
		}

		public static string StringAt35()
		{
			return CachedStrings[35] ?? DecodeAndCache(35, 487, 19);
		}

		public static string StringAt36()
		{
			// 506 + 3 = 509 for entry 37.
			return CachedStrings[36] ?? DecodeAndCache(36, 506, 3);
		}

		public static string StringAt37()
		{
			return CachedStrings[37] ?? DecodeAndCache(37, 509, 17);
		}

		public static string StringAt38()
		{
			// A one-byte span at 526, so entry 39 starts at 527.
			return CachedStrings[38] ?? DecodeAndCache(38, 526, 1);
		}

		public static string StringAt39()
		{
			return CachedStrings[39] ?? DecodeAndCache(39, 527, 16);
		}

		public static string StringAt40()
		{
			// A one-byte span at 543, so entry 41 starts at 544.
			return CachedStrings[40] ?? DecodeAndCache(40, 543, 1);
		}

		public static string StringAt41()
		{
			return CachedStrings[41] ?? DecodeAndCache(41, 544, 17);
		}

		public static string StringAt42()
		{
			return CachedStrings[42] ?? DecodeAndCache(42, 561, 5);
		}

		public static string StringAt43()
		{
			return CachedStrings[43] ?? DecodeAndCache(43, 566, 20);
		}

		public static string StringAt44()
		{
			return CachedStrings[44] ?? DecodeAndCache(44, 586, 19);
		}

		public static string StringAt45()
		{
			return CachedStrings[45] ?? DecodeAndCache(45, 605, 2);
		}

		public static string StringAt46()
		{
			return CachedStrings[46] ?? DecodeAndCache(46, 607, 24);
		}

		public static string StringAt47()
		{
			return CachedStrings[47] ?? DecodeAndCache(47, 631, 11);
		}

		public static string StringAt48()
		{
			return CachedStrings[48] ?? DecodeAndCache(48, 642, 22);
		}

		public static string StringAt49()
		{
			return CachedStrings[49] ?? DecodeAndCache(49, 664, 9);
		}

		public static string StringAt50()
		{
			return CachedStrings[50] ?? DecodeAndCache(50, 673, 14);
		}

		public static string StringAt51()
		{
			return CachedStrings[51] ?? DecodeAndCache(51, 687, 17);
		}

		public static string StringAt52()
		{
			return CachedStrings[52] ?? DecodeAndCache(52, 704, 15);
		}

		public static string StringAt53()
		{
			return CachedStrings[53] ?? DecodeAndCache(53, 719, 21);
		}

		public static string StringAt54()
		{
			// This entry covers bytes 740 through 1160, which is 421 bytes, and 740 + 421 = 1161
			// is the offset of entry 55. Only the first call pays for decoding all of it; later
			// calls return the cached string.
			return CachedStrings[54] ?? DecodeAndCache(54, 740, 421);
		}

		public static string StringAt55()
		{
			return CachedStrings[55] ?? DecodeAndCache(55, 1161, 17);
		}

		public static string StringAt56()
		{
			return CachedStrings[56] ?? DecodeAndCache(56, 1178, 3);
		}

		public static string StringAt57()
		{
			return CachedStrings[57] ?? DecodeAndCache(57, 1181, 14);
		}

		public static string StringAt58()
		{
			return CachedStrings[58] ?? DecodeAndCache(58, 1195, 7);
		}

		public static string StringAt59()
		{
			return CachedStrings[59] ?? DecodeAndCache(59, 1202, 18);
		}

		public static string StringAt60()
		{
			// Entries 60 to 62 read 3 bytes each, starting at 1220, 1223 and 1226, so entry 63
			// starts at 1229.
			return CachedStrings[60] ?? DecodeAndCache(60, 1220, 3);
		}

		public static string StringAt61()
		{
			return CachedStrings[61] ?? DecodeAndCache(61, 1223, 3);
		}

		public static string StringAt62()
		{
			return CachedStrings[62] ?? DecodeAndCache(62, 1226, 3);
		}

		public static string StringAt63()
		{
			return CachedStrings[63] ?? DecodeAndCache(63, 1229, 5);
		}

		public static string StringAt64()
		{
			return CachedStrings[64] ?? DecodeAndCache(64, 1234, 3);
		}

		public static string StringAt65()
		{
			return CachedStrings[65] ?? DecodeAndCache(65, 1237, 4);
		}

		public static string StringAt66()
		{
			// 1241 + 1 = 1242 for entry 67.
			return CachedStrings[66] ?? DecodeAndCache(66, 1241, 1);
		}

		public static string StringAt67()
		{
			// Entries 67 through 70 read 6 bytes each, from 1242, 1248, 1254 and 1260, which puts
			// entry 71 at 1266.
			return CachedStrings[67] ?? DecodeAndCache(67, 1242, 6);
		}

		public static string StringAt68()
		{
			return CachedStrings[68] ?? DecodeAndCache(68, 1248, 6);
		}

		public static string StringAt69()
		{
			return CachedStrings[69] ?? DecodeAndCache(69, 1254, 6);
		}

		public static string StringAt70()
		{
			return CachedStrings[70] ?? DecodeAndCache(70, 1260, 6);
		}

		public static string StringAt71()
		{
			return CachedStrings[71] ?? DecodeAndCache(71, 1266, 12);
		}

		public static string StringAt72()
		{
			// 1278 + 1 = 1279, the start of entry 73.
			return CachedStrings[72] ?? DecodeAndCache(72, 1278, 1);
		}

		public static string StringAt73()
		{
			// 1279 + 54 = 1333 for entry 74.
			return CachedStrings[73] ?? DecodeAndCache(73, 1279, 54);
		}

		public static string StringAt74()
		{
			return CachedStrings[74] ?? DecodeAndCache(74, 1333, 18);
		}

		public static string StringAt75()
		{
			// 1351 + 41 = 1392 for entry 76.
			return CachedStrings[75] ?? DecodeAndCache(75, 1351, 41);
		}

		public static string StringAt76()
		{
			return CachedStrings[76] ?? DecodeAndCache(76, 1392, 18);
		}

		public static string StringAt77()
		{
			return CachedStrings[77] ?? DecodeAndCache(77, 1410, 3);
		}

		public static string StringAt78()
		{
			// 1413 + 57 = 1470 for entry 79.
			return CachedStrings[78] ?? DecodeAndCache(78, 1413, 57);
		}

		public static string StringAt79()
		{
			return CachedStrings[79] ?? DecodeAndCache(79, 1470, 6);
		}

		public static string StringAt80()
		{
			return CachedStrings[80] ?? DecodeAndCache(80, 1476, 7);
		}

		public static string StringAt81()
		{
			return CachedStrings[81] ?? DecodeAndCache(81, 1483, 11);
		}

		public static string StringAt82()
		{
			return CachedStrings[82] ?? DecodeAndCache(82, 1494, 7);
		}

		public static string StringAt83()
		{
			return CachedStrings[83] ?? DecodeAndCache(83, 1501, 6);
		}

		public static string StringAt84()
		{
			return CachedStrings[84] ?? DecodeAndCache(84, 1507, 18);
		}

		public static string StringAt85()
		{
			return CachedStrings[85] ?? DecodeAndCache(85, 1525, 6);
		}

		public static string StringAt86()
		{
			return CachedStrings[86] ?? DecodeAndCache(86, 1531, 6);
		}

		public static string StringAt87()
		{
			return CachedStrings[87] ?? DecodeAndCache(87, 1537, 15);
		}

		public static string StringAt88()
		{
			// Entries 88 to 91 are a run of 6-byte spans at 1552, 1558, 1564 and 1570, and entry
			// 92 starts at 1576.
			return CachedStrings[88] ?? DecodeAndCache(88, 1552, 6);
		}

		public static string StringAt89()
		{
			return CachedStrings[89] ?? DecodeAndCache(89, 1558, 6);
		}

		public static string StringAt90()
		{
			return CachedStrings[90] ?? DecodeAndCache(90, 1564, 6);
		}

		public static string StringAt91()
		{
			return CachedStrings[91] ?? DecodeAndCache(91, 1570, 6);
		}

		public static string StringAt92()
		{
			return CachedStrings[92] ?? DecodeAndCache(92, 1576, 5);
		}

		public static string StringAt93()
		{
			return CachedStrings[93] ?? DecodeAndCache(93, 1581, 6);
		}

		public static string StringAt94()
		{
			return CachedStrings[94] ?? DecodeAndCache(94, 1587, 8);
		}

		public static string StringAt95()
		{
			return CachedStrings[95] ?? DecodeAndCache(95, 1595, 6);
		}

		public static string StringAt96()
		{
			return CachedStrings[96] ?? DecodeAndCache(96, 1601, 18);
		}

		public static string StringAt97()
		{
			return CachedStrings[97] ?? DecodeAndCache(97, 1619, 15);
		}

		public static string StringAt98()
		{
			return CachedStrings[98] ?? DecodeAndCache(98, 1634, 7);
		}

		public static string StringAt99()
		{
			return CachedStrings[99] ?? DecodeAndCache(99, 1641, 9);
		}

		public static string StringAt100()
		{
			// 1650 + 8 = 1658 for entry 101.
			return CachedStrings[100] ?? DecodeAndCache(100, 1650, 8);
		}

		public static string StringAt101()
		{
			return CachedStrings[101] ?? DecodeAndCache(101, 1658, 6);
		}

		public static string StringAt102()
		{
			return CachedStrings[102] ?? DecodeAndCache(102, 1664, 5);
		}

		public static string StringAt103()
		{
			return CachedStrings[103] ?? DecodeAndCache(103, 1669, 15);
		}

		public static string StringAt104()
		{
			return CachedStrings[104] ?? DecodeAndCache(104, 1684, 8);
		}

		public static string StringAt105()
		{
			return CachedStrings[105] ?? DecodeAndCache(105, 1692, 11);
		}

		public static string StringAt106()
		{
			return CachedStrings[106] ?? DecodeAndCache(106, 1703, 2);
		}

		public static string StringAt107()
		{
			// 1705 + 1 = 1706 for entry 108.
			return CachedStrings[107] ?? DecodeAndCache(107, 1705, 1);
		}

		public static string StringAt108()
		{
			return CachedStrings[108] ?? DecodeAndCache(108, 1706, 6);
		}

		public static string StringAt109()
		{
			return CachedStrings[109] ?? DecodeAndCache(109, 1712, 13);
		}

		public static string StringAt110()
		{
			return CachedStrings[110] ?? DecodeAndCache(110, 1725, 21);
		}

		public static string StringAt111()
		{
			return CachedStrings[111] ?? DecodeAndCache(111, 1746, 18);
		}

		public static string StringAt112()
		{
			return CachedStrings[112] ?? DecodeAndCache(112, 1764, 13);
		}

		public static string StringAt113()
		{
			return CachedStrings[113] ?? DecodeAndCache(113, 1777, 15);
		}

		public static string StringAt114()
		{
			return CachedStrings[114] ?? DecodeAndCache(114, 1792, 10);
		}

		public static string StringAt115()
		{
			return CachedStrings[115] ?? DecodeAndCache(115, 1802, 3);
		}

		public static string StringAt116()
		{
			return CachedStrings[116] ?? DecodeAndCache(116, 1805, 7);
		}

		public static string StringAt117()
		{
			return CachedStrings[117] ?? DecodeAndCache(117, 1812, 10);
		}

		public static string StringAt118()
		{
			return CachedStrings[118] ?? DecodeAndCache(118, 1822, 18);
		}

		public static string StringAt119()
		{
			// Entries 119 to 121 each read 13 bytes, from 1840, 1853 and 1866, so entry 122 starts
			// at 1879.
			return CachedStrings[119] ?? DecodeAndCache(119, 1840, 13);
		}

		public static string StringAt120()
		{
			return CachedStrings[120] ?? DecodeAndCache(120, 1853, 13);
		}

		public static string StringAt121()
		{
			return CachedStrings[121] ?? DecodeAndCache(121, 1866, 13);
		}

		public static string StringAt122()
		{
			return CachedStrings[122] ?? DecodeAndCache(122, 1879, 19);
		}

		public static string StringAt123()
		{
			return CachedStrings[123] ?? DecodeAndCache(123, 1898, 20);
		}

		public static string StringAt124()
		{
			return CachedStrings[124] ?? DecodeAndCache(124, 1918, 18);
		}

		public static string StringAt125()
		{
			return CachedStrings[125] ?? DecodeAndCache(125, 1936, 20);
		}

		public static string StringAt126()
		{
			return CachedStrings[126] ?? DecodeAndCache(126, 1956, 13);
		}

		public static string StringAt127()
		{
			return CachedStrings[127] ?? DecodeAndCache(127, 1969, 11);
		}

		public static string StringAt128()
		{
			// 1980 + 96 = 2076, the offset of entry 129.
			return CachedStrings[128] ?? DecodeAndCache(128, 1980, 96);
		}

		public static string StringAt129()
		{
			return CachedStrings[129] ?? DecodeAndCache(129, 2076, 2);
		}

		public static string StringAt130()
		{
			return CachedStrings[130] ?? DecodeAndCache(130, 2078, 4);
		}

		public static string StringAt131()
		{
			return CachedStrings[131] ?? DecodeAndCache(131, 2082, 9);
		}

		public static string StringAt132()
		{
			return CachedStrings[132] ?? DecodeAndCache(132, 2091, 9);
		}

		public static string StringAt133()
		{
			return CachedStrings[133] ?? DecodeAndCache(133, 2100, 7);
		}

		public static string StringAt134()
		{
			return CachedStrings[134] ?? DecodeAndCache(134, 2107, 9);
		}

		public static string StringAt135()
		{
			return CachedStrings[135] ?? DecodeAndCache(135, 2116, 20);
		}

		public static string StringAt136()
		{
			return CachedStrings[136] ?? DecodeAndCache(136, 2136, 4);
		}

		public static string StringAt137()
		{
			return CachedStrings[137] ?? DecodeAndCache(137, 2140, 10);
		}

		public static string StringAt138()
		{
			// 2150 + 38 = 2188 is where entry 139 starts, and 2188 + 33 = 2221 is where entry 140
			// starts.
			return CachedStrings[138] ?? DecodeAndCache(138, 2150, 38);
		}

		public static string StringAt139()
		{
			return CachedStrings[139] ?? DecodeAndCache(139, 2188, 33);
		}

		public static string StringAt140()
		{
			return CachedStrings[140] ?? DecodeAndCache(140, 2221, 22);
		}

		public static string StringAt141()
		{
			return CachedStrings[141] ?? DecodeAndCache(141, 2243, 13);
		}

		public static string StringAt142()
		{
			return CachedStrings[142] ?? DecodeAndCache(142, 2256, 12);
		}

		public static string StringAt143()
		{
			return CachedStrings[143] ?? DecodeAndCache(143, 2268, 30);
		}

		public static string StringAt144()
		{
			return CachedStrings[144] ?? DecodeAndCache(144, 2298, 19);
		}

		public static string StringAt145()
		{
			// 2317 + 78 = 2395 for entry 146.
			return CachedStrings[145] ?? DecodeAndCache(145, 2317, 78);
		}

		public static string StringAt146()
		{
			return CachedStrings[146] ?? DecodeAndCache(146, 2395, 22);
		}

		public static string StringAt147()
		{
			return CachedStrings[147] ?? DecodeAndCache(147, 2417, 35);
		}

		public static string StringAt148()
		{
			return CachedStrings[148] ?? DecodeAndCache(148, 2452, 21);
		}

		public static string StringAt149()
		{
			return CachedStrings[149] ?? DecodeAndCache(149, 2473, 13);
		}

		public static string StringAt150()
		{
			// 2486 + 13 = 2499 for entry 151.
			return CachedStrings[150] ?? DecodeAndCache(150, 2486, 13);
		}

		public static string StringAt151()
		{
			return CachedStrings[151] ?? DecodeAndCache(151, 2499, 12);
		}

		public static string StringAt152()
		{
			return CachedStrings[152] ?? DecodeAndCache(152, 2511, 14);
		}

		public static string StringAt153()
		{
			// 2525 + 35 = 2560 for entry 154.
			return CachedStrings[153] ?? DecodeAndCache(153, 2525, 35);
		}

		public static string StringAt154()
		{
			return CachedStrings[154] ?? DecodeAndCache(154, 2560, 23);
		}

		public static string StringAt155()
		{
			return CachedStrings[155] ?? DecodeAndCache(155, 2583, 20);
		}

		public static string StringAt156()
		{
			return CachedStrings[156] ?? DecodeAndCache(156, 2603, 6);
		}

		public static string StringAt157()
		{
			return CachedStrings[157] ?? DecodeAndCache(157, 2609, 6);
		}

		public static string StringAt158()
		{
			return CachedStrings[158] ?? DecodeAndCache(158, 2615, 13);
		}

		public static string StringAt159()
		{
			return CachedStrings[159] ?? DecodeAndCache(159, 2628, 21);
		}

		public static string StringAt160()
		{
			// 2649 + 39 = 2688 for entry 161.
			return CachedStrings[160] ?? DecodeAndCache(160, 2649, 39);
		}

		public static string StringAt161()
		{
			return CachedStrings[161] ?? DecodeAndCache(161, 2688, 4);
		}

		public static string StringAt162()
		{
			return CachedStrings[162] ?? DecodeAndCache(162, 2692, 5);
		}

		public static string StringAt163()
		{
			// Entries 163 to 165 read 4 bytes each, at 2697, 2701 and 2705, and end at 2709, where
			// entry 166 begins.
			return CachedStrings[163] ?? DecodeAndCache(163, 2697, 4);
		}

		public static string StringAt164()
		{
			return CachedStrings[164] ?? DecodeAndCache(164, 2701, 4);
		}

		public static string StringAt165()
		{
			return CachedStrings[165] ?? DecodeAndCache(165, 2705, 4);
		}

		public static string StringAt166()
		{
			// Entries 166 to 168 read 13 bytes each, at 2709, 2722 and 2735, and entry 169 follows
			// at 2748.
			return CachedStrings[166] ?? DecodeAndCache(166, 2709, 13);
		}

		public static string StringAt167()
		{
			return CachedStrings[167] ?? DecodeAndCache(167, 2722, 13);
		}

		public static string StringAt168()
		{
			return CachedStrings[168] ?? DecodeAndCache(168, 2735, 13);
		}

		public static string StringAt169()
		{
			return CachedStrings[169] ?? DecodeAndCache(169, 2748, 6);
		}

		public static string StringAt170()
		{
			return CachedStrings[170] ?? DecodeAndCache(170, 2754, 7);
		}

		public static string StringAt171()
		{
			return CachedStrings[171] ?? DecodeAndCache(171, 2761, 16);
		}

		public static string StringAt172()
		{
			return CachedStrings[172] ?? DecodeAndCache(172, 2777, 22);
		}

		public static string StringAt173()
		{
			return CachedStrings[173] ?? DecodeAndCache(173, 2799, 7);
		}

		public static string StringAt174()
		{
			// 2806 + 37 = 2843 for entry 175.
			return CachedStrings[174] ?? DecodeAndCache(174, 2806, 37);
		}

		public static string StringAt175()
		{
			return CachedStrings[175] ?? DecodeAndCache(175, 2843, 3);
		}

		public static string StringAt176()
		{
			// 2846 + 125 = 2971 for entry 177. As with every span, 125 is a byte count, so the
			// decoded string has 125 characters only if every byte is ASCII.
			return CachedStrings[176] ?? DecodeAndCache(176, 2846, 125);
		}

		public static string StringAt177()
		{
			return CachedStrings[177] ?? DecodeAndCache(177, 2971, 5);
		}

		public static string StringAt178()
		{
			// Entries 178 to 180 each read 10 bytes, from 2976, 2986 and 2996, so entry 181 starts
			// at 3006.
			return CachedStrings[178] ?? DecodeAndCache(178, 2976, 10);
		}

		public static string StringAt179()
		{
			return CachedStrings[179] ?? DecodeAndCache(179, 2986, 10);
		}

		public static string StringAt180()
		{
			return CachedStrings[180] ?? DecodeAndCache(180, 2996, 10);
		}

		public static string StringAt181()
		{
			// 3006 + 111 = 3117 for entry 182.
			return CachedStrings[181] ?? DecodeAndCache(181, 3006, 111);
		}

		public static string StringAt182()
		{
			return CachedStrings[182] ?? DecodeAndCache(182, 3117, 12);
		}

		public static string StringAt183()
		{
			return CachedStrings[183] ?? DecodeAndCache(183, 3129, 22);
		}

		public static string StringAt184()
		{
			return CachedStrings[184] ?? DecodeAndCache(184, 3151, 14);
		}

		public static string StringAt185()
		{
			return CachedStrings[185] ?? DecodeAndCache(185, 3165, 14);
		}

		public static string StringAt186()
		{
			return CachedStrings[186] ?? DecodeAndCache(186, 3179, 11);
		}

		public static string StringAt187()
		{
			return CachedStrings[187] ?? DecodeAndCache(187, 3190, 7);
		}

		public static string StringAt188()
		{
			return CachedStrings[188] ?? DecodeAndCache(188, 3197, 23);
		}

		public static string StringAt189()
		{
			return CachedStrings[189] ?? DecodeAndCache(189, 3220, 4);
		}

		public static string StringAt190()
		{
			return CachedStrings[190] ?? DecodeAndCache(190, 3224, 12);
		}

		public static string StringAt191()
		{
			return CachedStrings[191] ?? DecodeAndCache(191, 3236, 15);
		}

		public static string StringAt192()
		{
			// 3251 + 33 = 3284 for entry 193.
			return CachedStrings[192] ?? DecodeAndCache(192, 3251, 33);
		}

		public static string StringAt193()
		{
			return CachedStrings[193] ?? DecodeAndCache(193, 3284, 12);
		}

		public static string StringAt194()
		{
			// 3296 + 61 = 3357 for entry 195.
			return CachedStrings[194] ?? DecodeAndCache(194, 3296, 61);
		}

		public static string StringAt195()
		{
			return CachedStrings[195] ?? DecodeAndCache(195, 3357, 15);
		}

		public static string StringAt196()
		{
			return CachedStrings[196] ?? DecodeAndCache(196, 3372, 16);
		}

		public static string StringAt197()
		{
			return CachedStrings[197] ?? DecodeAndCache(197, 3388, 5);
		}

		public static string StringAt198()
		{
			return CachedStrings[198] ?? DecodeAndCache(198, 3393, 3);
		}

		public static string StringAt199()
		{
			return CachedStrings[199] ?? DecodeAndCache(199, 3396, 16);
		}

		public static string StringAt200()
		{
			// 3412 + 21 = 3433 for entry 201.
			return CachedStrings[200] ?? DecodeAndCache(200, 3412, 21);
		}

		public static string StringAt201()
		{
			return CachedStrings[201] ?? DecodeAndCache(201, 3433, 19);
		}

		public static string StringAt202()
		{
			return CachedStrings[202] ?? DecodeAndCache(202, 3452, 12);
		}

		public static string StringAt203()
		{
			return CachedStrings[203] ?? DecodeAndCache(203, 3464, 21);
		}

		public static string StringAt204()
		{
			// Entries 204 and 205 both read 33 bytes, first 3485 to 3518 and then 3518 to 3551.
			return CachedStrings[204] ?? DecodeAndCache(204, 3485, 33);
		}

		public static string StringAt205()
		{
			return CachedStrings[205] ?? DecodeAndCache(205, 3518, 33);
		}

		public static string StringAt206()
		{
			return CachedStrings[206] ?? DecodeAndCache(206, 3551, 11);
		}

		public static string StringAt207()
		{
			// 3562 + 69 = 3631. Entry 209 also reads 69 bytes, from 3637 to 3706.
			return CachedStrings[207] ?? DecodeAndCache(207, 3562, 69);
		}

		public static string StringAt208()
		{
			return CachedStrings[208] ?? DecodeAndCache(208, 3631, 6);
		}

		public static string StringAt209()
		{
			return CachedStrings[209] ?? DecodeAndCache(209, 3637, 69);
		}

		public static string StringAt210()
		{
			// 3706 + 1 = 3707 for entry 211.
			return CachedStrings[210] ?? DecodeAndCache(210, 3706, 1);
		}

		public static string StringAt211()
		{
			// 3707 + 64 = 3771 for entry 212.
			return CachedStrings[211] ?? DecodeAndCache(211, 3707, 64);
		}

		public static string StringAt212()
		{
			return CachedStrings[212] ?? DecodeAndCache(212, 3771, 3);
		}

		public static string StringAt213()
		{
			// 3774 + 108 = 3882 for entry 214.
			return CachedStrings[213] ?? DecodeAndCache(213, 3774, 108);
		}

		public static string StringAt214()
		{
			return CachedStrings[214] ?? DecodeAndCache(214, 3882, 72);
		}

		public static string StringAt215()
		{
			// 3954 + 1 = 3955 for entry 216.
			return CachedStrings[215] ?? DecodeAndCache(215, 3954, 1);
		}

		public static string StringAt216()
		{
			// 3955 + 63 = 4018, and entry 217 then runs 56 bytes to 4074.
			return CachedStrings[216] ?? DecodeAndCache(216, 3955, 63);
		}

		public static string StringAt217()
		{
			return CachedStrings[217] ?? DecodeAndCache(217, 4018, 56);
		}

		public static string StringAt218()
		{
			// 4074 + 36 = 4110 for entry 219.
			return CachedStrings[218] ?? DecodeAndCache(218, 4074, 36);
		}

		public static string StringAt219()
		{
			return CachedStrings[219] ?? DecodeAndCache(219, 4110, 16);
		}

		public static string StringAt220()
		{
			return CachedStrings[220] ?? DecodeAndCache(220, 4126, 16);
		}

		public static string StringAt221()
		{
			return CachedStrings[221] ?? DecodeAndCache(221, 4142, 20);
		}

		public static string StringAt222()
		{
			return CachedStrings[222] ?? DecodeAndCache(222, 4162, 8);
		}

		public static string StringAt223()
		{
			return CachedStrings[223] ?? DecodeAndCache(223, 4170, 8);
		}

		public static string StringAt224()
		{
			return CachedStrings[224] ?? DecodeAndCache(224, 4178, 12);
		}

		public static string StringAt225()
		{
			return CachedStrings[225] ?? DecodeAndCache(225, 4190, 32);
		}

		public static string StringAt226()
		{
			return CachedStrings[226] ?? DecodeAndCache(226, 4222, 28);
		}

		public static string StringAt227()
		{
			// 4250 + 76 = 4326. Entries 228 and 229 then read 32 bytes each and end at 4390.
			return CachedStrings[227] ?? DecodeAndCache(227, 4250, 76);
		}

		public static string StringAt228()
		{
			return CachedStrings[228] ?? DecodeAndCache(228, 4326, 32);
		}

		public static string StringAt229()
		{
			return CachedStrings[229] ?? DecodeAndCache(229, 4358, 32);
		}

		public static string StringAt230()
		{
			return CachedStrings[230] ?? DecodeAndCache(230, 4390, 28);
		}

		public static string StringAt231()
		{
			// 4418 + 60 = 4478, and entry 232 is the single byte at 4478.
			return CachedStrings[231] ?? DecodeAndCache(231, 4418, 60);
		}

		public static string StringAt232()
		{
			return CachedStrings[232] ?? DecodeAndCache(232, 4478, 1);
		}

		public static string StringAt233()
		{
			// 4479 + 80 = 4559 for entry 234.
			return CachedStrings[233] ?? DecodeAndCache(233, 4479, 80);
		}

		public static string StringAt234()
		{
			// 4559 + 59 = 4618, and entry 235 then reads 55 bytes to 4673.
			return CachedStrings[234] ?? DecodeAndCache(234, 4559, 59);
		}

		public static string StringAt235()
		{
			return CachedStrings[235] ?? DecodeAndCache(235, 4618, 55);
		}

		public static string StringAt236()
		{
			return CachedStrings[236] ?? DecodeAndCache(236, 4673, 6);
		}

		public static string StringAt237()
		{
			return CachedStrings[237] ?? DecodeAndCache(237, 4679, 6);
		}

		public static string StringAt238()
		{
			// 4685 + 160 = 4845, where entry 239 starts.
			return CachedStrings[238] ?? DecodeAndCache(238, 4685, 160);
		}

		public static string StringAt239()
		{
			return CachedStrings[239] ?? DecodeAndCache(239, 4845, 20);
		}

		public static string StringAt240()
		{
			return CachedStrings[240] ?? DecodeAndCache(240, 4865, 2);
		}

		public static string StringAt241()
		{
			return CachedStrings[241] ?? DecodeAndCache(241, 4867, 10);
		}

		public static string StringAt242()
		{
			return CachedStrings[242] ?? DecodeAndCache(242, 4877, 20);
		}

		public static string StringAt243()
		{
			return CachedStrings[243] ?? DecodeAndCache(243, 4897, 2);
		}

		public static string StringAt244()
		{
			return CachedStrings[244] ?? DecodeAndCache(244, 4899, 16);
		}

		public static string StringAt245()
		{
			return CachedStrings[245] ?? DecodeAndCache(245, 4915, 2);
		}

		public static string StringAt246()
		{
			// 4917 + 42 = 4959 for entry 247.
			return CachedStrings[246] ?? DecodeAndCache(246, 4917, 42);
		}

		public static string StringAt247()
		{
			return CachedStrings[247] ?? DecodeAndCache(247, 4959, 3);
		}

		public static string StringAt248()
		{
			return CachedStrings[248] ?? DecodeAndCache(248, 4962, 1);
		}

		public static string StringAt249()
		{
			return CachedStrings[249] ?? DecodeAndCache(249, 4963, 28);
		}

		public static string StringAt250()
		{
			// 4991 + 39 = 5030 for entry 251.
			return CachedStrings[250] ?? DecodeAndCache(250, 4991, 39);
		}

		public static string StringAt251()
		{
			return CachedStrings[251] ?? DecodeAndCache(251, 5030, 3);
		}

		public static string StringAt252()
		{
			return CachedStrings[252] ?? DecodeAndCache(252, 5033, 16);
		}

		public static string StringAt253()
		{
			return CachedStrings[253] ?? DecodeAndCache(253, 5049, 4);
		}

		public static string StringAt254()
		{
			return CachedStrings[254] ?? DecodeAndCache(254, 5053, 29);
		}

		public static string StringAt255()
		{
			// 5082 + 148 = 5230 for entry 256.
			return CachedStrings[255] ?? DecodeAndCache(255, 5082, 148);
		}

		public static string StringAt256()
		{
			return CachedStrings[256] ?? DecodeAndCache(256, 5230, 28);
		}

		public static string StringAt257()
		{
			return CachedStrings[257] ?? DecodeAndCache(257, 5258, 15);
		}

		public static string StringAt258()
		{
			return CachedStrings[258] ?? DecodeAndCache(258, 5273, 17);
		}

		public static string StringAt259()
		{
			return CachedStrings[259] ?? DecodeAndCache(259, 5290, 13);
		}

		public static string StringAt260()
		{
			return CachedStrings[260] ?? DecodeAndCache(260, 5303, 15);
		}

		public static string StringAt261()
		{
			return CachedStrings[261] ?? DecodeAndCache(261, 5318, 4);
		}

		public static string StringAt262()
		{
			// 5322 + 1 = 5323 for entry 263.
			return CachedStrings[262] ?? DecodeAndCache(262, 5322, 1);
		}

		public static string StringAt263()
		{
			return CachedStrings[263] ?? DecodeAndCache(263, 5323, 2);
		}

		public static string StringAt264()
		{
			return CachedStrings[264] ?? DecodeAndCache(264, 5325, 20);
		}

		public static string StringAt265()
		{
			return CachedStrings[265] ?? DecodeAndCache(265, 5345, 12);
		}

		public static string StringAt266()
		{
			return CachedStrings[266] ?? DecodeAndCache(266, 5357, 14);
		}

		public static string StringAt267()
		{
			return CachedStrings[267] ?? DecodeAndCache(267, 5371, 18);
		}

		public static string StringAt268()
		{
			return CachedStrings[268] ?? DecodeAndCache(268, 5389, 19);
		}

		public static string StringAt269()
		{
			return CachedStrings[269] ?? DecodeAndCache(269, 5408, 5);
		}

		public static string StringAt270()
		{
			return CachedStrings[270] ?? DecodeAndCache(270, 5413, 12);
		}

		public static string StringAt271()
		{
			// 5425 + 58 = 5483 for entry 272.
			return CachedStrings[271] ?? DecodeAndCache(271, 5425, 58);
		}

		public static string StringAt272()
		{
			return CachedStrings[272] ?? DecodeAndCache(272, 5483, 16);
		}

		public static string StringAt273()
		{
			return CachedStrings[273] ?? DecodeAndCache(273, 5499, 23);
		}

		public static string StringAt274()
		{
			return CachedStrings[274] ?? DecodeAndCache(274, 5522, 12);
		}

		public static string StringAt275()
		{
			return CachedStrings[275] ?? DecodeAndCache(275, 5534, 24);
		}

		public static string StringAt276()
		{
			return CachedStrings[276] ?? DecodeAndCache(276, 5558, 18);
		}

		public static string StringAt277()
		{
			return CachedStrings[277] ?? DecodeAndCache(277, 5576, 12);
		}

		public static string StringAt278()
		{
			return CachedStrings[278] ?? DecodeAndCache(278, 5588, 14);
		}

		public static string StringAt279()
		{
			// 5602 + 61 = 5663 for entry 280.
			return CachedStrings[279] ?? DecodeAndCache(279, 5602, 61);
		}

		public static string StringAt280()
		{
			return CachedStrings[280] ?? DecodeAndCache(280, 5663, 12);
		}

		public static string StringAt281()
		{
			return CachedStrings[281] ?? DecodeAndCache(281, 5675, 15);
		}

		public static string StringAt282()
		{
			return CachedStrings[282] ?? DecodeAndCache(282, 5690, 18);
		}

		public static string StringAt283()
		{
			return CachedStrings[283] ?? DecodeAndCache(283, 5708, 18);
		}

		public static string StringAt284()
		{
			return CachedStrings[284] ?? DecodeAndCache(284, 5726, 4);
		}

		public static string StringAt285()
		{
			return CachedStrings[285] ?? DecodeAndCache(285, 5730, 19);
		}

		public static string StringAt286()
		{
			return CachedStrings[286] ?? DecodeAndCache(286, 5749, 3);
		}

		public static string StringAt287()
		{
			return CachedStrings[287] ?? DecodeAndCache(287, 5752, 9);
		}

		public static string StringAt288()
		{
			return CachedStrings[288] ?? DecodeAndCache(288, 5761, 8);
		}

		public static string StringAt289()
		{
			return CachedStrings[289] ?? DecodeAndCache(289, 5769, 16);
		}

		public static string StringAt290()
		{
			return CachedStrings[290] ?? DecodeAndCache(290, 5785, 20);
		}

		public static string StringAt291()
		{
			return CachedStrings[291] ?? DecodeAndCache(291, 5805, 15);
		}

		public static string StringAt292()
		{
			// 5820 + 73 = 5893, and entry 293 then reads 43 bytes to 5936.
			return CachedStrings[292] ?? DecodeAndCache(292, 5820, 73);
		}

		public static string StringAt293()
		{
			return CachedStrings[293] ?? DecodeAndCache(293, 5893, 43);
		}

		public static string StringAt294()
		{
			return CachedStrings[294] ?? DecodeAndCache(294, 5936, 11);
		}

		public static string StringAt295()
		{
			return CachedStrings[295] ?? DecodeAndCache(295, 5947, 12);
		}

		public static string StringAt296()
		{
			return CachedStrings[296] ?? DecodeAndCache(296, 5959, 11);
		}

		public static string StringAt297()
		{
			return CachedStrings[297] ?? DecodeAndCache(297, 5970, 14);
		}

		public static string StringAt298()
		{
			return CachedStrings[298] ?? DecodeAndCache(298, 5984, 9);
		}

		public static string StringAt299()
		{
			return CachedStrings[299] ?? DecodeAndCache(299, 5993, 16);
		}

		public static string StringAt300()
		{
			// 6009 + 14 = 6023 for entry 301.
			return CachedStrings[300] ?? DecodeAndCache(300, 6009, 14);
		}

		public static string StringAt301()
		{
			return CachedStrings[301] ?? DecodeAndCache(301, 6023, 12);
		}

		public static string StringAt302()
		{
			return CachedStrings[302] ?? DecodeAndCache(302, 6035, 10);
		}

		public static string StringAt303()
		{
			return CachedStrings[303] ?? DecodeAndCache(303, 6045, 12);
		}

		public static string StringAt304()
		{
			// 6057 + 86 = 6143, and entry 305 continues for 33 bytes to 6176.
			return CachedStrings[304] ?? DecodeAndCache(304, 6057, 86);
		}

		public static string StringAt305()
		{
			return CachedStrings[305] ?? DecodeAndCache(305, 6143, 33);
		}

		public static string StringAt306()
		{
			return CachedStrings[306] ?? DecodeAndCache(306, 6176, 24);
		}

		public static string StringAt307()
		{
			return CachedStrings[307] ?? DecodeAndCache(307, 6200, 21);
		}

		public static string StringAt308()
		{
			return CachedStrings[308] ?? DecodeAndCache(308, 6221, 12);
		}

		public static string StringAt309()
		{
			return CachedStrings[309] ?? DecodeAndCache(309, 6233, 27);
		}

		public static string StringAt310()
		{
			return CachedStrings[310] ?? DecodeAndCache(310, 6260, 6);
		}

		public static string StringAt311()
		{
			return CachedStrings[311] ?? DecodeAndCache(311, 6266, 12);
		}

		public static string StringAt312()
		{
			return CachedStrings[312] ?? DecodeAndCache(312, 6278, 9);
		}

		public static string StringAt313()
		{
			return CachedStrings[313] ?? DecodeAndCache(313, 6287, 9);
		}

		public static string StringAt314()
		{
			return CachedStrings[314] ?? DecodeAndCache(314, 6296, 15);
		}

		public static string StringAt315()
		{
			return CachedStrings[315] ?? DecodeAndCache(315, 6311, 9);
		}

		public static string StringAt316()
		{
			return CachedStrings[316] ?? DecodeAndCache(316, 6320, 12);
		}

		public static string StringAt317()
		{
			return CachedStrings[317] ?? DecodeAndCache(317, 6332, 6);
		}

		public static string StringAt318()
		{
			return CachedStrings[318] ?? DecodeAndCache(318, 6338, 12);
		}

		public static string StringAt319()
		{
			return CachedStrings[319] ?? DecodeAndCache(319, 6350, 3);
		}

		public static string StringAt320()
		{
			return CachedStrings[320] ?? DecodeAndCache(320, 6353, 15);
		}

		public static string StringAt321()
		{
			return CachedStrings[321] ?? DecodeAndCache(321, 6368, 12);
		}

		public static string StringAt322()
		{
			return CachedStrings[322] ?? DecodeAndCache(322, 6380, 6);
		}

		public static string StringAt323()
		{
			return CachedStrings[323] ?? DecodeAndCache(323, 6386, 9);
		}

		public static string StringAt324()
		{
			return CachedStrings[324] ?? DecodeAndCache(324, 6395, 7);
		}

		public static string StringAt325()
		{
			return CachedStrings[325] ?? DecodeAndCache(325, 6402, 12);
		}

		public static string StringAt326()
		{
			return CachedStrings[326] ?? DecodeAndCache(326, 6414, 7);
		}

		public static string StringAt327()
		{
			return CachedStrings[327] ?? DecodeAndCache(327, 6421, 24);
		}

		public static string StringAt328()
		{
			return CachedStrings[328] ?? DecodeAndCache(328, 6445, 18);
		}

		public static string StringAt329()
		{
			return CachedStrings[329] ?? DecodeAndCache(329, 6463, 12);
		}

		public static string StringAt330()
		{
			return CachedStrings[330] ?? DecodeAndCache(330, 6475, 15);
		}

		public static string StringAt331()
		{
			// Entries 331 and 332 each read 3 bytes, 6490 to 6493 and then 6493 to 6496.
			return CachedStrings[331] ?? DecodeAndCache(331, 6490, 3);
		}

		public static string StringAt332()
		{
			return CachedStrings[332] ?? DecodeAndCache(332, 6493, 3);
		}

		public static string StringAt333()
		{
			return CachedStrings[333] ?? DecodeAndCache(333, 6496, 9);
		}

		public static string StringAt334()
		{
			return CachedStrings[334] ?? DecodeAndCache(334, 6505, 9);
		}

		public static string StringAt335()
		{
			// 6514 + 1 = 6515 for entry 336.
			return CachedStrings[335] ?? DecodeAndCache(335, 6514, 1);
		}

		public static string StringAt336()
		{
			return CachedStrings[336] ?? DecodeAndCache(336, 6515, 3);
		}

		public static string StringAt337()
		{
			// 6518 + 129 = 6647 for entry 338.
			return CachedStrings[337] ?? DecodeAndCache(337, 6518, 129);
		}

		public static string StringAt338()
		{
			// Entries 338 and 339 read 3 bytes each, at 6647 and 6650, so entry 340 starts at
			// 6653.
			return CachedStrings[338] ?? DecodeAndCache(338, 6647, 3);
		}

		public static string StringAt339()
		{
			return CachedStrings[339] ?? DecodeAndCache(339, 6650, 3);
		}

		public static string StringAt340()
		{
			// The longest span in this part: 6653 + 152 = 6805, the offset of entry 341.
			return CachedStrings[340] ?? DecodeAndCache(340, 6653, 152);
		}

		public static string StringAt341()
		{
			// 6805 + 45 = 6850 for entry 342.
			return CachedStrings[341] ?? DecodeAndCache(341, 6805, 45);
		}

		public static string StringAt342()
		{
			return CachedStrings[342] ?? DecodeAndCache(342, 6850, 18);
		}

		public static string StringAt343()
		{
			return CachedStrings[343] ?? DecodeAndCache(343, 6868, 5);
		}

		public static string StringAt344()
		{
			return CachedStrings[344] ?? DecodeAndCache(344, 6873, 12);
		}

		public static string StringAt345()
		{
			return CachedStrings[345] ?? DecodeAndCache(345, 6885, 5);
		}

		public static string StringAt346()
		{
			return CachedStrings[346] ?? DecodeAndCache(346, 6890, 8);
		}

		public static string StringAt347()
		{
			return CachedStrings[347] ?? DecodeAndCache(347, 6898, 8);
		}

		public static string StringAt348()
		{
			// 6906 + 51 = 6957. Entries 349 and 350 follow with 60 and 57 bytes and end at 7074.
			return CachedStrings[348] ?? DecodeAndCache(348, 6906, 51);
		}

		public static string StringAt349()
		{
			return CachedStrings[349] ?? DecodeAndCache(349, 6957, 60);
		}

		public static string StringAt350()
		{
			return CachedStrings[350] ?? DecodeAndCache(350, 7017, 57);
		}

		public static string StringAt351()
		{
			return CachedStrings[351] ?? DecodeAndCache(351, 7074, 12);
		}

		public static string StringAt352()
		{
			return CachedStrings[352] ?? DecodeAndCache(352, 7086, 10);
		}

		public static string StringAt353()
		{
			return CachedStrings[353] ?? DecodeAndCache(353, 7096, 12);
		}

		public static string StringAt354()
		{
			return CachedStrings[354] ?? DecodeAndCache(354, 7108, 8);
		}

		public static string StringAt355()
		{
			return CachedStrings[355] ?? DecodeAndCache(355, 7116, 20);
		}

		public static string StringAt356()
		{
			return CachedStrings[356] ?? DecodeAndCache(356, 7136, 9);
		}

		public static string StringAt357()
		{
			// 7145 + 77 = 7222 for entry 358.
			return CachedStrings[357] ?? DecodeAndCache(357, 7145, 77);
		}

		public static string StringAt358()
		{
			// Entries 358 to 360 read 2 bytes each, at 7222, 7224 and 7226, and entry 361 starts
			// at 7228.
			return CachedStrings[358] ?? DecodeAndCache(358, 7222, 2);
		}

		public static string StringAt359()
		{
			return CachedStrings[359] ?? DecodeAndCache(359, 7224, 2);
		}

		public static string StringAt360()
		{
			return CachedStrings[360] ?? DecodeAndCache(360, 7226, 2);
		}

		public static string StringAt361()
		{
			return CachedStrings[361] ?? DecodeAndCache(361, 7228, 7);
		}

		public static string StringAt362()
		{
			return CachedStrings[362] ?? DecodeAndCache(362, 7235, 6);
		}

		public static string StringAt363()
		{
			return CachedStrings[363] ?? DecodeAndCache(363, 7241, 6);
		}

		public static string StringAt364()
		{
			return CachedStrings[364] ?? DecodeAndCache(364, 7247, 10);
		}

		public static string StringAt365()
		{
			return CachedStrings[365] ?? DecodeAndCache(365, 7257, 21);
		}

		public static string StringAt366()
		{
			return CachedStrings[366] ?? DecodeAndCache(366, 7278, 7);
		}

		public static string StringAt367()
		{
			return CachedStrings[367] ?? DecodeAndCache(367, 7285, 10);
		}

		public static string StringAt368()
		{
			return CachedStrings[368] ?? DecodeAndCache(368, 7295, 9);
		}

		public static string StringAt369()
		{
			return CachedStrings[369] ?? DecodeAndCache(369, 7304, 11);
		}

		public static string StringAt370()
		{
			// 7315 + 108 = 7423 for entry 371.
			return CachedStrings[370] ?? DecodeAndCache(370, 7315, 108);
		}

		public static string StringAt371()
		{
			// Entries 371 to 373 are 2-byte spans at 7423, 7425 and 7427 and end at 7429.
			return CachedStrings[371] ?? DecodeAndCache(371, 7423, 2);
		}

		public static string StringAt372()
		{
			return CachedStrings[372] ?? DecodeAndCache(372, 7425, 2);
		}

		public static string StringAt373()
		{
			return CachedStrings[373] ?? DecodeAndCache(373, 7427, 2);
		}

		public static string StringAt374()
		{
			// 7429 + 148 = 7577, and entry 375 then reads 48 bytes up to 7625.
			return CachedStrings[374] ?? DecodeAndCache(374, 7429, 148);
		}

		public static string StringAt375()
		{
			return CachedStrings[375] ?? DecodeAndCache(375, 7577, 48);
		}

		public static string StringAt376()
		{
			// Entries 376 to 378 read 6 bytes each, at 7625, 7631 and 7637, and entry 379 begins
			// at 7643.
			return CachedStrings[376] ?? DecodeAndCache(376, 7625, 6);
		}

		public static string StringAt377()
		{
			return CachedStrings[377] ?? DecodeAndCache(377, 7631, 6);
		}

		public static string StringAt378()
		{
			return CachedStrings[378] ?? DecodeAndCache(378, 7637, 6);
		}

		public static string StringAt379()
		{
			return CachedStrings[379] ?? DecodeAndCache(379, 7643, 10);
		}

		public static string StringAt380()
		{
			return CachedStrings[380] ?? DecodeAndCache(380, 7653, 6);
		}

		public static string StringAt381()
		{
			// Entries 381 and 382 read 3 bytes each, at 7659 and 7662, so entry 383 starts at
			// 7665.
			return CachedStrings[381] ?? DecodeAndCache(381, 7659, 3);
		}

		public static string StringAt382()
		{
			return CachedStrings[382] ?? DecodeAndCache(382, 7662, 3);
		}

		public static string StringAt383()
		{
			return CachedStrings[383] ?? DecodeAndCache(383, 7665, 16);
		}

		public static string StringAt384()
		{
			// 7681 + 57 = 7738, the offset entry 385 uses.
			return CachedStrings[384] ?? DecodeAndCache(384, 7681, 57);
		}

		/// <summary>
		/// Slot 385 is the highest slot these accessors read. CachedStrings therefore needs at
		/// least 386 elements before every accessor here can run without IndexOutOfRangeException.
		/// </summary>
		public static string StringAt385()
		{
			// The last entry of this part. Its end, 7738 + 45 = 7783, is where the next part's
			// first entry, slot 386, starts.
			return CachedStrings[385] ?? DecodeAndCache(385, 7738, 45);
		}
	}
}
