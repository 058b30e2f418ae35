/*
 * Static accessors return the strings for slots 386 through 770 of CachedStrings, with one method
 * per slot. Each method reads its slot and returns that value when it is not null. When the slot
 * is null, the method calls DecodeAndCache with the same index and two further integers, and
 * returns that call's result. The accessors hold no state of their own, and CachedStrings and
 * DecodeAndCache are shared with the rest of the partial class StringTable. Across the whole run,
 * each call's second argument equals the previous call's second argument plus its third, starting
 * at 7783 and reaching 16889 after Text770.
 */
namespace App.Text;

internal partial class StringTable
{
	/// <summary>
	/// Text386 opens the running sum: 7783 + 58 = 7841 is the second argument of Text387. Changing
	/// 58 here would require shifting every later second argument by the same difference to keep
	/// the chain intact.
	/// </summary>
	public static string Text386()
	{
		// The ?? operator tests only for null, so a slot that already holds an empty string is
		// returned as is and DecodeAndCache is not called. Nothing in this method writes to
		// CachedStrings, so whether a later call skips DecodeAndCache depends on DecodeAndCache
		// filling the slot.
		return CachedStrings[386] ?? DecodeAndCache(386, 7783, 58);
	}

	/// <summary>
	/// Text387 takes its second argument from the previous pair, 7783 + 58 = 7841, and its own 31
	/// carries the sum to 7872 for Text388.
	/// </summary>
	public static string Text387()
	{
		// The index read from CachedStrings and the first argument passed to DecodeAndCache are
		// both 387 here. That pairing holds in every accessor, and a mismatch would check one slot
		// while handing a different index to DecodeAndCache.
		return CachedStrings[387] ?? DecodeAndCache(387, 7841, 31);
	}

	public static string Text388()
	{
		// No lock is taken before the null test, so two callers reaching Text388 together while
		// slot 388 is null both call DecodeAndCache with 388, 7872 and 30. Each of them returns
		// its own result.
		return CachedStrings[388] ?? DecodeAndCache(388, 7872, 30);
	}

	/// <summary>
	/// Text389 passes the first large third argument, 112, so Text390 starts at 7902 + 112 = 8014.
	/// </summary>
	public static string Text389()
	{
		return CachedStrings[389] ?? DecodeAndCache(389, 7902, 112);
	}

	public static string Text390()
	{
		return CachedStrings[390] ?? DecodeAndCache(390, 8014, 58);
	}

	public static string Text391()
	{
		// For Text391, 8072 + 12 = 8084, which becomes the second argument of Text392.
		return CachedStrings[391] ?? DecodeAndCache(391, 8072, 12);
	}

	public static string Text392()
	{
		return CachedStrings[392] ?? DecodeAndCache(392, 8084, 9);
	}

	public static string Text393()
	{
		return CachedStrings[393] ?? DecodeAndCache(393, 8093, 8);
	}

	public static string Text394()
	{
		// Text394 gives 8101 + 5 = 8106. Text395 then adds 7 to reach 8113, the second argument of
		// Text396.
		return CachedStrings[394] ?? DecodeAndCache(394, 8101, 5);
	}

	public static string Text395()
	{
		return CachedStrings[395] ?? DecodeAndCache(395, 8106, 7);
	}

	public static string Text396()
	{
		return CachedStrings[396] ?? DecodeAndCache(396, 8113, 4);
	}

	public static string Text397()
	{
		return CachedStrings[397] ?? DecodeAndCache(397, 8117, 3);
	}

	public static string Text398()
	{
		return CachedStrings[398] ?? DecodeAndCache(398, 8120, 5);
	}

	public static string Text399()
	{
		// Text399 begins a run of nineteen accessors, Text399 through Text417, that all pass 2 as
		// the third argument. Their second arguments therefore climb by 2, from 8125 up to 8161.
		return CachedStrings[399] ?? DecodeAndCache(399, 8125, 2);
	}

	public static string Text400()
	{
		return CachedStrings[400] ?? DecodeAndCache(400, 8127, 2);
	}

	public static string Text401()
	{
		return CachedStrings[401] ?? DecodeAndCache(401, 8129, 2);
	}

	public static string Text402()
	{
		return CachedStrings[402] ?? DecodeAndCache(402, 8131, 2);
	}

	public static string Text403()
	{
		return CachedStrings[403] ?? DecodeAndCache(403, 8133, 2);
	}

	public static string Text404()
	{
		return CachedStrings[404] ?? DecodeAndCache(404, 8135, 2);
	}

	public static string Text405()
	{
		return CachedStrings[405] ?? DecodeAndCache(405, 8137, 2);
	}

	public static string Text406()
	{
		return CachedStrings[406] ?? DecodeAndCache(406, 8139, 2);
	}

	public static string Text407()
	{
		return CachedStrings[407] ?? DecodeAndCache(407, 8141, 2);
	}

	public static string Text408()
	{
		// Text408 sits in the middle of that run, and 8125 + 2 × 9 = 8143 matches its second
		// argument.
		return CachedStrings[408] ?? DecodeAndCache(408, 8143, 2);
	}

	public static string Text409()
	{
		return CachedStrings[409] ?? DecodeAndCache(409, 8145, 2);
	}

	public static string Text410()
	{
		return CachedStrings[410] ?? DecodeAndCache(410, 8147, 2);
	}

	public static string Text411()
	{
		return CachedStrings[411] ?? DecodeAndCache(411, 8149, 2);
	}

	public static string Text412()
	{
		return CachedStrings[412] ?? DecodeAndCache(412, 8151, 2);
	}

	public static string Text413()
	{
		return CachedStrings[413] ?? DecodeAndCache(413, 8153, 2);
	}

	public static string Text414()
	{
		return CachedStrings[414] ?? DecodeAndCache(414, 8155, 2);
	}

	public static string Text415()
	{
		return CachedStrings[415] ?? DecodeAndCache(415, 8157, 2);
	}

	public static string Text416()
	{
		return CachedStrings[416] ?? DecodeAndCache(416, 8159, 2);
	}

	public static string Text417()
	{
		// Text417 closes the run of twos: 8161 + 2 = 8163 is where Text418 starts, with a third
		// argument of 3.
		return CachedStrings[417] ?? DecodeAndCache(417, 8161, 2);
	}

	public static string Text418()
	{
		return CachedStrings[418] ?? DecodeAndCache(418, 8163, 3);
	}

	public static string Text419()
	{
		return CachedStrings[419] ?? DecodeAndCache(419, 8166, 3);
	}

	public static string Text420()
	{
		return CachedStrings[420] ?? DecodeAndCache(420, 8169, 3);
	}

	public static string Text421()
	{
		// Text421 through Text430 share a third argument of 4, so they step from 8172 to 8208.
		// Then 8208 + 4 = 8212 becomes the second argument of Text431.
		return CachedStrings[421] ?? DecodeAndCache(421, 8172, 4);
	}

	public static string Text422()
	{
		return CachedStrings[422] ?? DecodeAndCache(422, 8176, 4);
	}

	public static string Text423()
	{
		return CachedStrings[423] ?? DecodeAndCache(423, 8180, 4);
	}

	public static string Text424()
	{
		return CachedStrings[424] ?? DecodeAndCache(424, 8184, 4);
	}

	public static string Text425()
	{
		return CachedStrings[425] ?? DecodeAndCache(425, 8188, 4);
	}

	public static string Text426()
	{
		return CachedStrings[426] ?? DecodeAndCache(426, 8192, 4);
	}

	public static string Text427()
	{
		return CachedStrings[427] ?? DecodeAndCache(427, 8196, 4);
	}

	public static string Text428()
	{
		return CachedStrings[428] ?? DecodeAndCache(428, 8200, 4);
	}

	public static string Text429()
	{
		return CachedStrings[429] ?? DecodeAndCache(429, 8204, 4);
	}

	public static string Text430()
	{
		return CachedStrings[430] ?? DecodeAndCache(430, 8208, 4);
	}

	public static string Text431()
	{
		// Text431 and Text432 both pass 5: 8212 becomes 8217, which becomes 8222, and Text433 adds
		// 3 to reach 8225.
		return CachedStrings[431] ?? DecodeAndCache(431, 8212, 5);
	}

	public static string Text432()
	{
		return CachedStrings[432] ?? DecodeAndCache(432, 8217, 5);
	}

	public static string Text433()
	{
		return CachedStrings[433] ?? DecodeAndCache(433, 8222, 3);
	}

	public static string Text434()
	{
		// Text434 adds 61 to 8225, giving 8286 for Text435.
		return CachedStrings[434] ?? DecodeAndCache(434, 8225, 61);
	}

	public static string Text435()
	{
		return CachedStrings[435] ?? DecodeAndCache(435, 8286, 18);
	}

	public static string Text436()
	{
		return CachedStrings[436] ?? DecodeAndCache(436, 8304, 59);
	}

	public static string Text437()
	{
		return CachedStrings[437] ?? DecodeAndCache(437, 8363, 24);
	}

	public static string Text438()
	{
		return CachedStrings[438] ?? DecodeAndCache(438, 8387, 24);
	}

	public static string Text439()
	{
		return CachedStrings[439] ?? DecodeAndCache(439, 8411, 12);
	}

	public static string Text440()
	{
		return CachedStrings[440] ?? DecodeAndCache(440, 8423, 12);
	}

	public static string Text441()
	{
		return CachedStrings[441] ?? DecodeAndCache(441, 8435, 14);
	}

	public static string Text442()
	{
		// Text442 adds 8 to 8449, giving 8457 for Text443.
		return CachedStrings[442] ?? DecodeAndCache(442, 8449, 8);
	}

	public static string Text443()
	{
		return CachedStrings[443] ?? DecodeAndCache(443, 8457, 15);
	}

	public static string Text444()
	{
		return CachedStrings[444] ?? DecodeAndCache(444, 8472, 35);
	}

	public static string Text445()
	{
		return CachedStrings[445] ?? DecodeAndCache(445, 8507, 32);
	}

	public static string Text446()
	{
		return CachedStrings[446] ?? DecodeAndCache(446, 8539, 56);
	}

	public static string Text447()
	{
		// Text447 adds 92 to 8595, giving 8687 for Text448.
		return CachedStrings[447] ?? DecodeAndCache(447, 8595, 92);
	}

	public static string Text448()
	{
		return CachedStrings[448] ?? DecodeAndCache(448, 8687, 26);
	}

	public static string Text449()
	{
		// Text449 adds 111 to 8713, giving 8824 for Text450.
		return CachedStrings[449] ?? DecodeAndCache(449, 8713, 111);
	}

	public static string Text450()
	{
		return CachedStrings[450] ?? DecodeAndCache(450, 8824, 16);
	}

	public static string Text451()
	{
		return CachedStrings[451] ?? DecodeAndCache(451, 8840, 33);
	}

	public static string Text452()
	{
		return CachedStrings[452] ?? DecodeAndCache(452, 8873, 25);
	}

	public static string Text453()
	{
		// Text453 adds 67 to 8898, giving 8965 for Text454.
		return CachedStrings[453] ?? DecodeAndCache(453, 8898, 67);
	}

	public static string Text454()
	{
		return CachedStrings[454] ?? DecodeAndCache(454, 8965, 35);
	}

	public static string Text455()
	{
		// Text455 moves from 9000 to 9018, and Text456 adds 48 to reach 9066.
		return CachedStrings[455] ?? DecodeAndCache(455, 9000, 18);
	}

	public static string Text456()
	{
		return CachedStrings[456] ?? DecodeAndCache(456, 9018, 48);
	}

	public static string Text457()
	{
		return CachedStrings[457] ?? DecodeAndCache(457, 9066, 15);
	}

	public static string Text458()
	{
		return CachedStrings[458] ?? DecodeAndCache(458, 9081, 28);
	}

	public static string Text459()
	{
		return CachedStrings[459] ?? DecodeAndCache(459, 9109, 14);
	}

	public static string Text460()
	{
		return CachedStrings[460] ?? DecodeAndCache(460, 9123, 26);
	}

	public static string Text461()
	{
		// Text460 through Text463 all pass 26, so their second arguments are 9123, 9149, 9175 and
		// 9201, and Text464 starts at 9227.
		return CachedStrings[461] ?? DecodeAndCache(461, 9149, 26);
	}

	public static string Text462()
	{
		return CachedStrings[462] ?? DecodeAndCache(462, 9175, 26);
	}

	public static string Text463()
	{
		return CachedStrings[463] ?? DecodeAndCache(463, 9201, 26);
	}

	public static string Text464()
	{
		// Text464 and Text465 both pass 32: 9227 + 32 = 9259, then 9259 + 32 = 9291 for Text466.
		return CachedStrings[464] ?? DecodeAndCache(464, 9227, 32);
	}

	public static string Text465()
	{
		return CachedStrings[465] ?? DecodeAndCache(465, 9259, 32);
	}

	public static string Text466()
	{
		return CachedStrings[466] ?? DecodeAndCache(466, 9291, 26);
	}

	public static string Text467()
	{
		return CachedStrings[467] ?? DecodeAndCache(467, 9317, 26);
	}

	public static string Text468()
	{
		return CachedStrings[468] ?? DecodeAndCache(468, 9343, 12);
	}

	public static string Text469()
	{
		return CachedStrings[469] ?? DecodeAndCache(469, 9355, 30);
	}

	public static string Text470()
	{
		// Text470 adds 56 to 9385, giving 9441 for Text471.
		return CachedStrings[470] ?? DecodeAndCache(470, 9385, 56);
	}

	public static string Text471()
	{
		return CachedStrings[471] ?? DecodeAndCache(471, 9441, 24);
	}

	public static string Text472()
	{
		return CachedStrings[472] ?? DecodeAndCache(472, 9465, 39);
	}

	public static string Text473()
	{
		// Text473 adds 66 to 9504, giving 9570 for Text474.
		return CachedStrings[473] ?? DecodeAndCache(473, 9504, 66);
	}

	public static string Text474()
	{
		return CachedStrings[474] ?? DecodeAndCache(474, 9570, 24);
	}

	public static string Text475()
	{
		return CachedStrings[475] ?? DecodeAndCache(475, 9594, 24);
	}

	public static string Text476()
	{
		return CachedStrings[476] ?? DecodeAndCache(476, 9618, 23);
	}

	public static string Text477()
	{
		return CachedStrings[477] ?? DecodeAndCache(477, 9641, 4);
	}

	public static string Text478()
	{
		return CachedStrings[478] ?? DecodeAndCache(478, 9645, 5);
	}

	public static string Text479()
	{
		// Text479 passes 1, the smallest third argument in the run, so Text480 starts only one
		// higher, at 9650 + 1 = 9651. No accessor here passes 0, so no two accessors share a
		// second argument.
		return CachedStrings[479] ?? DecodeAndCache(479, 9650, 1);
	}

	public static string Text480()
	{
		return CachedStrings[480] ?? DecodeAndCache(480, 9651, 19);
	}

	public static string Text481()
	{
		return CachedStrings[481] ?? DecodeAndCache(481, 9670, 32);
	}

	public static string Text482()
	{
		return CachedStrings[482] ?? DecodeAndCache(482, 9702, 20);
	}

	public static string Text483()
	{
		return CachedStrings[483] ?? DecodeAndCache(483, 9722, 19);
	}

	public static string Text484()
	{
		// Text484 also passes 1, moving the sum from 9741 to 9742 for Text485.
		return CachedStrings[484] ?? DecodeAndCache(484, 9741, 1);
	}

	public static string Text485()
	{
		return CachedStrings[485] ?? DecodeAndCache(485, 9742, 19);
	}

	public static string Text486()
	{
		return CachedStrings[486] ?? DecodeAndCache(486, 9761, 19);
	}

	public static string Text487()
	{
		// Text487 through Text489 share 25, giving 9780, 9805 and 9830. Text490 then passes 26, so
		// 9855 + 26 = 9881.
		return CachedStrings[487] ?? DecodeAndCache(487, 9780, 25);
	}

	public static string Text488()
	{
		return CachedStrings[488] ?? DecodeAndCache(488, 9805, 25);
	}

	public static string Text489()
	{
		return CachedStrings[489] ?? DecodeAndCache(489, 9830, 25);
	}

	public static string Text490()
	{
		return CachedStrings[490] ?? DecodeAndCache(490, 9855, 26);
	}

	public static string Text491()
	{
		return CachedStrings[491] ?? DecodeAndCache(491, 9881, 25);
	}

	public static string Text492()
	{
		return CachedStrings[492] ?? DecodeAndCache(492, 9906, 23);
	}

	public static string Text493()
	{
		return CachedStrings[493] ?? DecodeAndCache(493, 9929, 25);
	}

	public static string Text494()
	{
		// Text494 and Text495 both pass 9: 9954 becomes 9963, which becomes 9972 for Text496.
		return CachedStrings[494] ?? DecodeAndCache(494, 9954, 9);
	}

	public static string Text495()
	{
		return CachedStrings[495] ?? DecodeAndCache(495, 9963, 9);
	}

	public static string Text496()
	{
		return CachedStrings[496] ?? DecodeAndCache(496, 9972, 21);
	}

	public static string Text497()
	{
		return CachedStrings[497] ?? DecodeAndCache(497, 9993, 4);
	}

	public static string Text498()
	{
		return CachedStrings[498] ?? DecodeAndCache(498, 9997, 5);
	}

	public static string Text499()
	{
		// Text499 and Text500 both pass 6: 10002 becomes 10008, which becomes 10014. Text501 then
		// adds 1 to reach 10015.
		return CachedStrings[499] ?? DecodeAndCache(499, 10002, 6);
	}

	public static string Text500()
	{
		return CachedStrings[500] ?? DecodeAndCache(500, 10008, 6);
	}

	public static string Text501()
	{
		return CachedStrings[501] ?? DecodeAndCache(501, 10014, 1);
	}

	public static string Text502()
	{
		return CachedStrings[502] ?? DecodeAndCache(502, 10015, 27);
	}

	public static string Text503()
	{
		return CachedStrings[503] ?? DecodeAndCache(503, 10042, 27);
	}

	public static string Text504()
	{
		// Text504 and Text505 both pass 17: 10069 becomes 10086, which becomes 10103 for Text506.
		return CachedStrings[504] ?? DecodeAndCache(504, 10069, 17);
	}

	public static string Text505()
	{
		return CachedStrings[505] ?? DecodeAndCache(505, 10086, 17);
	}

	public static string Text506()
	{
		return CachedStrings[506] ?? DecodeAndCache(506, 10103, 33);
	}

	public static string Text507()
	{
		return CachedStrings[507] ?? DecodeAndCache(507, 10136, 18);
	}

	public static string Text508()
	{
		return CachedStrings[508] ?? DecodeAndCache(508, 10154, 48);
	}

	public static string Text509()
	{
		return CachedStrings[509] ?? DecodeAndCache(509, 10202, 6);
	}

	public static string Text510()
	{
		return CachedStrings[510] ?? DecodeAndCache(510, 10208, 27);
	}

	public static string Text511()
	{
		// Text511 adds 70 to 10235, giving 10305, where Text512 starts.
		return CachedStrings[511] ?? DecodeAndCache(511, 10235, 70);
	}

	public static string Text512()
	{
		// Text512 adds 95 to 10305, giving 10400, and Text513 then adds 73 to reach 10473.
		return CachedStrings[512] ?? DecodeAndCache(512, 10305, 95);
	}

	public static string Text513()
	{
		return CachedStrings[513] ?? DecodeAndCache(513, 10400, 73);
	}

	public static string Text514()
	{
		return CachedStrings[514] ?? DecodeAndCache(514, 10473, 22);
	}

	public static string Text515()
	{
		return CachedStrings[515] ?? DecodeAndCache(515, 10495, 23);
	}

	public static string Text516()
	{
		// Text516 passes 1, moving the sum from 10518 to 10519.
		return CachedStrings[516] ?? DecodeAndCache(516, 10518, 1);
	}

	public static string Text517()
	{
		return CachedStrings[517] ?? DecodeAndCache(517, 10519, 17);
	}

	public static string Text518()
	{
		return CachedStrings[518] ?? DecodeAndCache(518, 10536, 23);
	}

	public static string Text519()
	{
		return CachedStrings[519] ?? DecodeAndCache(519, 10559, 9);
	}

	public static string Text520()
	{
		return CachedStrings[520] ?? DecodeAndCache(520, 10568, 22);
	}

	public static string Text521()
	{
		return CachedStrings[521] ?? DecodeAndCache(521, 10590, 22);
	}

	public static string Text522()
	{
		// Text522 passes 2, moving the sum from 10612 to 10614 for Text523.
		return CachedStrings[522] ?? DecodeAndCache(522, 10612, 2);
	}

	public static string Text523()
	{
		return CachedStrings[523] ?? DecodeAndCache(523, 10614, 22);
	}

	public static string Text524()
	{
		return CachedStrings[524] ?? DecodeAndCache(524, 10636, 6);
	}

	public static string Text525()
	{
		// Text525 passes 1, moving the sum from 10642 to 10643 for Text526.
		return CachedStrings[525] ?? DecodeAndCache(525, 10642, 1);
	}

	public static string Text526()
	{
		return CachedStrings[526] ?? DecodeAndCache(526, 10643, 18);
	}

	public static string Text527()
	{
		return CachedStrings[527] ?? DecodeAndCache(527, 10661, 21);
	}

	public static string Text528()
	{
		// Text528, Text529 and Text530 pass 41, 42 and 51, moving the sum from 10682 to 10723,
		// then 10765, then 10816.
		return CachedStrings[528] ?? DecodeAndCache(528, 10682, 41);
	}

	public static string Text529()
	{
		return CachedStrings[529] ?? DecodeAndCache(529, 10723, 42);
	}

	public static string Text530()
	{
		return CachedStrings[530] ?? DecodeAndCache(530, 10765, 51);
	}

	public static string Text531()
	{
		return CachedStrings[531] ?? DecodeAndCache(531, 10816, 22);
	}

	public static string Text532()
	{
		return CachedStrings[532] ?? DecodeAndCache(532, 10838, 15);
	}

	public static string Text533()
	{
		// Text533 and Text534 both pass 9: 10853 becomes 10862, which becomes 10871.
		return CachedStrings[533] ?? DecodeAndCache(533, 10853, 9);
	}

	public static string Text534()
	{
		return CachedStrings[534] ?? DecodeAndCache(534, 10862, 9);
	}

	public static string Text535()
	{
		return CachedStrings[535] ?? DecodeAndCache(535, 10871, 25);
	}

	public static string Text536()
	{
		return CachedStrings[536] ?? DecodeAndCache(536, 10896, 15);
	}

	public static string Text537()
	{
		return CachedStrings[537] ?? DecodeAndCache(537, 10911, 6);
	}

	public static string Text538()
	{
		// Text538 adds 93 to 10917, giving 11010 for Text539.
		return CachedStrings[538] ?? DecodeAndCache(538, 10917, 93);
	}

	public static string Text539()
	{
		return CachedStrings[539] ?? DecodeAndCache(539, 11010, 16);
	}

	public static string Text540()
	{
		return CachedStrings[540] ?? DecodeAndCache(540, 11026, 27);
	}

	public static string Text541()
	{
		return CachedStrings[541] ?? DecodeAndCache(541, 11053, 28);
	}

	public static string Text542()
	{
		return CachedStrings[542] ?? DecodeAndCache(542, 11081, 6);
	}

	public static string Text543()
	{
		// Text543 adds 65 to 11087, giving 11152. Text546 passes the same 65, taking 11186 to
		// 11251.
		return CachedStrings[543] ?? DecodeAndCache(543, 11087, 65);
	}

	public static string Text544()
	{
		return CachedStrings[544] ?? DecodeAndCache(544, 11152, 16);
	}

	public static string Text545()
	{
		return CachedStrings[545] ?? DecodeAndCache(545, 11168, 18);
	}

	public static string Text546()
	{
		return CachedStrings[546] ?? DecodeAndCache(546, 11186, 65);
	}

	public static string Text547()
	{
		return CachedStrings[547] ?? DecodeAndCache(547, 11251, 3);
	}

	public static string Text548()
	{
		return CachedStrings[548] ?? DecodeAndCache(548, 11254, 12);
	}

	public static string Text549()
	{
		// Text549 adds 60 to 11266, giving 11326 for Text550.
		return CachedStrings[549] ?? DecodeAndCache(549, 11266, 60);
	}

	public static string Text550()
	{
		return CachedStrings[550] ?? DecodeAndCache(550, 11326, 18);
	}

	public static string Text551()
	{
		return CachedStrings[551] ?? DecodeAndCache(551, 11344, 24);
	}

	public static string Text552()
	{
		// Text552 adds 61 to 11368, giving 11429, and Text553 then adds 43 to reach 11472.
		return CachedStrings[552] ?? DecodeAndCache(552, 11368, 61);
	}

	public static string Text553()
	{
		return CachedStrings[553] ?? DecodeAndCache(553, 11429, 43);
	}

	public static string Text554()
	{
		return CachedStrings[554] ?? DecodeAndCache(554, 11472, 10);
	}

	public static string Text555()
	{
		return CachedStrings[555] ?? DecodeAndCache(555, 11482, 20);
	}

	public static string Text556()
	{
		return CachedStrings[556] ?? DecodeAndCache(556, 11502, 15);
	}

	public static string Text557()
	{
		// Text557 and Text558 both pass 14: 11517 becomes 11531, which becomes 11545.
		return CachedStrings[557] ?? DecodeAndCache(557, 11517, 14);
	}

	public static string Text558()
	{
		return CachedStrings[558] ?? DecodeAndCache(558, 11531, 14);
	}

	public static string Text559()
	{
		return CachedStrings[559] ?? DecodeAndCache(559, 11545, 13);
	}

	public static string Text560()
	{
		// Text560 through Text578 form a second run of nineteen accessors that pass 2. Their
		// second arguments go from 11558 to 11594, and 11594 + 2 = 11596 starts Text579.
		return CachedStrings[560] ?? DecodeAndCache(560, 11558, 2);
	}

	public static string Text561()
	{
		return CachedStrings[561] ?? DecodeAndCache(561, 11560, 2);
	}

	public static string Text562()
	{
		return CachedStrings[562] ?? DecodeAndCache(562, 11562, 2);
	}

	public static string Text563()
	{
		return CachedStrings[563] ?? DecodeAndCache(563, 11564, 2);
	}

	public static string Text564()
	{
		return CachedStrings[564] ?? DecodeAndCache(564, 11566, 2);
	}

	public static string Text565()
	{
		return CachedStrings[565] ?? DecodeAndCache(565, 11568, 2);
	}

	public static string Text566()
	{
		return CachedStrings[566] ?? DecodeAndCache(566, 11570, 2);
	}

	public static string Text567()
	{
		return CachedStrings[567] ?? DecodeAndCache(567, 11572, 2);
	}

	public static string Text568()
	{
		return CachedStrings[568] ?? DecodeAndCache(568, 11574, 2);
	}

	public static string Text569()
	{
		return CachedStrings[569] ?? DecodeAndCache(569, 11576, 2);
	}

	public static string Text570()
	{
		// Text570 is ten steps into that run: 11558 + 2 × 10 = 11578.
		return CachedStrings[570] ?? DecodeAndCache(570, 11578, 2);
	}

	public static string Text571()
	{
		return CachedStrings[571] ?? DecodeAndCache(571, 11580, 2);
	}

	public static string Text572()
	{
		return CachedStrings[572] ?? DecodeAndCache(572, 11582, 2);
	}

	public static string Text573()
	{
		return CachedStrings[573] ?? DecodeAndCache(573, 11584, 2);
	}

	public static string Text574()
	{
		return CachedStrings[574] ?? DecodeAndCache(574, 11586, 2);
	}

	public static string Text575()
	{
		return CachedStrings[575] ?? DecodeAndCache(575, 11588, 2);
	}

	public static string Text576()
	{
		return CachedStrings[576] ?? DecodeAndCache(576, 11590, 2);
	}

	public static string Text577()
	{
		return CachedStrings[577] ?? DecodeAndCache(577, 11592, 2);
	}

	public static string Text578()
	{
		return CachedStrings[578] ?? DecodeAndCache(578, 11594, 2);
	}

	public static string Text579()
	{
		// Text579 through Text581 pass 3, giving 11596, 11599 and 11602, with Text582 starting at
		// 11605.
		return CachedStrings[579] ?? DecodeAndCache(579, 11596, 3);
	}

	public static string Text580()
	{
		return CachedStrings[580] ?? DecodeAndCache(580, 11599, 3);
	}

	public static string Text581()
	{
		return CachedStrings[581] ?? DecodeAndCache(581, 11602, 3);
	}

	public static string Text582()
	{
		// Text582 and Text583 both pass 17: 11605 becomes 11622, which becomes 11639.
		return CachedStrings[582] ?? DecodeAndCache(582, 11605, 17);
	}

	public static string Text583()
	{
		return CachedStrings[583] ?? DecodeAndCache(583, 11622, 17);
	}

	public static string Text584()
	{
		// Text584 through Text600 are seventeen accessors that pass 7. Text600's second argument
		// is 11639 + 7 × 16 = 11751, and 11751 + 7 = 11758 starts Text601.
		return CachedStrings[584] ?? DecodeAndCache(584, 11639, 7);
	}

	public static string Text585()
	{
		return CachedStrings[585] ?? DecodeAndCache(585, 11646, 7);
	}

	public static string Text586()
	{
		return CachedStrings[586] ?? DecodeAndCache(586, 11653, 7);
	}

	public static string Text587()
	{
		return CachedStrings[587] ?? DecodeAndCache(587, 11660, 7);
	}

	public static string Text588()
	{
		return CachedStrings[588] ?? DecodeAndCache(588, 11667, 7);
	}

	public static string Text589()
	{
		return CachedStrings[589] ?? DecodeAndCache(589, 11674, 7);
	}

	public static string Text590()
	{
		return CachedStrings[590] ?? DecodeAndCache(590, 11681, 7);
	}

	public static string Text591()
	{
		return CachedStrings[591] ?? DecodeAndCache(591, 11688, 7);
	}

	public static string Text592()
	{
		// Text592 is eight steps into the run of sevens: 11639 + 7 × 8 = 11695.
		return CachedStrings[592] ?? DecodeAndCache(592, 11695, 7);
	}

	public static string Text593()
	{
		return CachedStrings[593] ?? DecodeAndCache(593, 11702, 7);
	}

	public static string Text594()
	{
		return CachedStrings[594] ?? DecodeAndCache(594, 11709, 7);
	}

	public static string Text595()
	{
		return CachedStrings[595] ?? DecodeAndCache(595, 11716, 7);
	}

	public static string Text596()
	{
		return CachedStrings[596] ?? DecodeAndCache(596, 11723, 7);
	}

	public static string Text597()
	{
		return CachedStrings[597] ?? DecodeAndCache(597, 11730, 7);
	}

	public static string Text598()
	{
		return CachedStrings[598] ?? DecodeAndCache(598, 11737, 7);
	}

	public static string Text599()
	{
		return CachedStrings[599] ?? DecodeAndCache(599, 11744, 7);
	}

	public static string Text600()
	{
		return CachedStrings[600] ?? DecodeAndCache(600, 11751, 7);
	}

	public static string Text601()
	{
		// Text601 through Text607 pass 1 each, so their second arguments run from 11758 to 11764
		// in steps of one, and Text608 starts at 11765.
		return CachedStrings[601] ?? DecodeAndCache(601, 11758, 1);
	}

	public static string Text602()
	{
		return CachedStrings[602] ?? DecodeAndCache(602, 11759, 1);
	}

	public static string Text603()
	{
		return CachedStrings[603] ?? DecodeAndCache(603, 11760, 1);
	}

	public static string Text604()
	{
		return CachedStrings[604] ?? DecodeAndCache(604, 11761, 1);
	}

	public static string Text605()
	{
		return CachedStrings[605] ?? DecodeAndCache(605, 11762, 1);
	}

	public static string Text606()
	{
		return CachedStrings[606] ?? DecodeAndCache(606, 11763, 1);
	}

	public static string Text607()
	{
		return CachedStrings[607] ?? DecodeAndCache(607, 11764, 1);
	}

	public static string Text608()
	{
		return CachedStrings[608] ?? DecodeAndCache(608, 11765, 3);
	}

	public static string Text609()
	{
		// Text609 adds 301 to 11768, giving 12069, one of the largest steps in the run.
		return CachedStrings[609] ?? DecodeAndCache(609, 11768, 301);
	}

	public static string Text610()
	{
		return CachedStrings[610] ?? DecodeAndCache(610, 12069, 12);
	}

	public static string Text611()
	{
		return CachedStrings[611] ?? DecodeAndCache(611, 12081, 13);
	}

	public static string Text612()
	{
		// Text612 adds 12 to 12094, giving 12106 for Text613.
		return CachedStrings[612] ?? DecodeAndCache(612, 12094, 12);
	}

	public static string Text613()
	{
		return CachedStrings[613] ?? DecodeAndCache(613, 12106, 15);
	}

	public static string Text614()
	{
		return CachedStrings[614] ?? DecodeAndCache(614, 12121, 13);
	}

	public static string Text615()
	{
		return CachedStrings[615] ?? DecodeAndCache(615, 12134, 10);
	}

	public static string Text616()
	{
		return CachedStrings[616] ?? DecodeAndCache(616, 12144, 17);
	}

	public static string Text617()
	{
		return CachedStrings[617] ?? DecodeAndCache(617, 12161, 15);
	}

	public static string Text618()
	{
		// Text618 adds 12 to 12176, giving 12188 for Text619.
		return CachedStrings[618] ?? DecodeAndCache(618, 12176, 12);
	}

	public static string Text619()
	{
		return CachedStrings[619] ?? DecodeAndCache(619, 12188, 13);
	}

	public static string Text620()
	{
		return CachedStrings[620] ?? DecodeAndCache(620, 12201, 9);
	}

	public static string Text621()
	{
		return CachedStrings[621] ?? DecodeAndCache(621, 12210, 10);
	}

	public static string Text622()
	{
		// Text622 adds 271 to 12220, giving 12491 for Text623.
		return CachedStrings[622] ?? DecodeAndCache(622, 12220, 271);
	}

	public static string Text623()
	{
		return CachedStrings[623] ?? DecodeAndCache(623, 12491, 12);
	}

	public static string Text624()
	{
		return CachedStrings[624] ?? DecodeAndCache(624, 12503, 13);
	}

	public static string Text625()
	{
		return CachedStrings[625] ?? DecodeAndCache(625, 12516, 5);
	}

	public static string Text626()
	{
		return CachedStrings[626] ?? DecodeAndCache(626, 12521, 8);
	}

	public static string Text627()
	{
		// Text626 and Text627 both pass 8: 12521 becomes 12529, which becomes 12537.
		return CachedStrings[627] ?? DecodeAndCache(627, 12529, 8);
	}

	public static string Text628()
	{
		return CachedStrings[628] ?? DecodeAndCache(628, 12537, 7);
	}

	public static string Text629()
	{
		return CachedStrings[629] ?? DecodeAndCache(629, 12544, 33);
	}

	public static string Text630()
	{
		return CachedStrings[630] ?? DecodeAndCache(630, 12577, 30);
	}

	public static string Text631()
	{
		return CachedStrings[631] ?? DecodeAndCache(631, 12607, 33);
	}

	public static string Text632()
	{
		return CachedStrings[632] ?? DecodeAndCache(632, 12640, 12);
	}

	public static string Text633()
	{
		return CachedStrings[633] ?? DecodeAndCache(633, 12652, 13);
	}

	public static string Text634()
	{
		return CachedStrings[634] ?? DecodeAndCache(634, 12665, 9);
	}

	public static string Text635()
	{
		// Text629, Text631 and Text635 all pass 33. For Text635, 12674 + 33 = 12707.
		return CachedStrings[635] ?? DecodeAndCache(635, 12674, 33);
	}

	public static string Text636()
	{
		return CachedStrings[636] ?? DecodeAndCache(636, 12707, 14);
	}

	public static string Text637()
	{
		return CachedStrings[637] ?? DecodeAndCache(637, 12721, 21);
	}

	public static string Text638()
	{
		return CachedStrings[638] ?? DecodeAndCache(638, 12742, 57);
	}

	public static string Text639()
	{
		// Text639 through Text641 share 6, giving 12799, 12805 and 12811, and Text642 starts at
		// 12817.
		return CachedStrings[639] ?? DecodeAndCache(639, 12799, 6);
	}

	public static string Text640()
	{
		return CachedStrings[640] ?? DecodeAndCache(640, 12805, 6);
	}

	public static string Text641()
	{
		return CachedStrings[641] ?? DecodeAndCache(641, 12811, 6);
	}

	public static string Text642()
	{
		// Text642 adds 96 to 12817, giving 12913 for Text643.
		return CachedStrings[642] ?? DecodeAndCache(642, 12817, 96);
	}

	public static string Text643()
	{
		return CachedStrings[643] ?? DecodeAndCache(643, 12913, 7);
	}

	public static string Text644()
	{
		return CachedStrings[644] ?? DecodeAndCache(644, 12920, 21);
	}

	public static string Text645()
	{
		return CachedStrings[645] ?? DecodeAndCache(645, 12941, 13);
	}

	public static string Text646()
	{
		return CachedStrings[646] ?? DecodeAndCache(646, 12954, 14);
	}

	public static string Text647()
	{
		return CachedStrings[647] ?? DecodeAndCache(647, 12968, 11);
	}

	public static string Text648()
	{
		return CachedStrings[648] ?? DecodeAndCache(648, 12979, 7);
	}

	public static string Text649()
	{
		return CachedStrings[649] ?? DecodeAndCache(649, 12986, 28);
	}

	public static string Text650()
	{
		return CachedStrings[650] ?? DecodeAndCache(650, 13014, 17);
	}

	public static string Text651()
	{
		return CachedStrings[651] ?? DecodeAndCache(651, 13031, 37);
	}

	public static string Text652()
	{
		return CachedStrings[652] ?? DecodeAndCache(652, 13068, 39);
	}

	public static string Text653()
	{
		return CachedStrings[653] ?? DecodeAndCache(653, 13107, 29);
	}

	public static string Text654()
	{
		// Text654 adds 80 to 13136, giving 13216, and Text655 then adds 2 to reach 13218.
		return CachedStrings[654] ?? DecodeAndCache(654, 13136, 80);
	}

	public static string Text655()
	{
		return CachedStrings[655] ?? DecodeAndCache(655, 13216, 2);
	}

	public static string Text656()
	{
		// Text656 and Text657 both pass 15: 13218 becomes 13233, which becomes 13248.
		return CachedStrings[656] ?? DecodeAndCache(656, 13218, 15);
	}

	public static string Text657()
	{
		return CachedStrings[657] ?? DecodeAndCache(657, 13233, 15);
	}

	public static string Text658()
	{
		return CachedStrings[658] ?? DecodeAndCache(658, 13248, 6);
	}

	public static string Text659()
	{
		return CachedStrings[659] ?? DecodeAndCache(659, 13254, 9);
	}

	public static string Text660()
	{
		return CachedStrings[660] ?? DecodeAndCache(660, 13263, 40);
	}

	public static string Text661()
	{
		return CachedStrings[661] ?? DecodeAndCache(661, 13303, 63);
	}

	public static string Text662()
	{
		return CachedStrings[662] ?? DecodeAndCache(662, 13366, 11);
	}

	public static string Text663()
	{
		// Text663 adds 254 to 13377, giving 13631 for Text664.
		return CachedStrings[663] ?? DecodeAndCache(663, 13377, 254);
	}

	public static string Text664()
	{
		return CachedStrings[664] ?? DecodeAndCache(664, 13631, 2);
	}

	public static string Text665()
	{
		return CachedStrings[665] ?? DecodeAndCache(665, 13633, 7);
	}

	public static string Text666()
	{
		return CachedStrings[666] ?? DecodeAndCache(666, 13640, 5);
	}

	public static string Text667()
	{
		return CachedStrings[667] ?? DecodeAndCache(667, 13645, 2);
	}

	public static string Text668()
	{
		return CachedStrings[668] ?? DecodeAndCache(668, 13647, 5);
	}

	public static string Text669()
	{
		return CachedStrings[669] ?? DecodeAndCache(669, 13652, 5);
	}

	public static string Text670()
	{
		return CachedStrings[670] ?? DecodeAndCache(670, 13657, 6);
	}

	public static string Text671()
	{
		return CachedStrings[671] ?? DecodeAndCache(671, 13663, 14);
	}

	public static string Text672()
	{
		return CachedStrings[672] ?? DecodeAndCache(672, 13677, 4);
	}

	public static string Text673()
	{
		return CachedStrings[673] ?? DecodeAndCache(673, 13681, 7);
	}

	public static string Text674()
	{
		// Text674 and Text675 both pass 2: 13688 becomes 13690, which becomes 13692.
		return CachedStrings[674] ?? DecodeAndCache(674, 13688, 2);
	}

	public static string Text675()
	{
		return CachedStrings[675] ?? DecodeAndCache(675, 13690, 2);
	}

	public static string Text676()
	{
		return CachedStrings[676] ?? DecodeAndCache(676, 13692, 15);
	}

	public static string Text677()
	{
		return CachedStrings[677] ?? DecodeAndCache(677, 13707, 16);
	}

	public static string Text678()
	{
		return CachedStrings[678] ?? DecodeAndCache(678, 13723, 9);
	}

	public static string Text679()
	{
		return CachedStrings[679] ?? DecodeAndCache(679, 13732, 34);
	}

	public static string Text680()
	{
		return CachedStrings[680] ?? DecodeAndCache(680, 13766, 13);
	}

	public static string Text681()
	{
		return CachedStrings[681] ?? DecodeAndCache(681, 13779, 15);
	}

	public static string Text682()
	{
		return CachedStrings[682] ?? DecodeAndCache(682, 13794, 38);
	}

	public static string Text683()
	{
		// Text683 passes 1, moving the sum from 13832 to 13833. Text684 then adds 113 to reach
		// 13946.
		return CachedStrings[683] ?? DecodeAndCache(683, 13832, 1);
	}

	public static string Text684()
	{
		return CachedStrings[684] ?? DecodeAndCache(684, 13833, 113);
	}

	public static string Text685()
	{
		return CachedStrings[685] ?? DecodeAndCache(685, 13946, 48);
	}

	public static string Text686()
	{
		// Text686 adds 37 to 13994, giving 14031 for Text687.
		return CachedStrings[686] ?? DecodeAndCache(686, 13994, 37);
	}

	public static string Text687()
	{
		return CachedStrings[687] ?? DecodeAndCache(687, 14031, 3);
	}

	public static string Text688()
	{
		return CachedStrings[688] ?? DecodeAndCache(688, 14034, 5);
	}

	public static string Text689()
	{
		return CachedStrings[689] ?? DecodeAndCache(689, 14039, 65);
	}

	public static string Text690()
	{
		return CachedStrings[690] ?? DecodeAndCache(690, 14104, 6);
	}

	public static string Text691()
	{
		// Text691 passes 417, the largest third argument anywhere in the run, so Text692 starts at
		// 14110 + 417 = 14527.
		return CachedStrings[691] ?? DecodeAndCache(691, 14110, 417);
	}

	public static string Text692()
	{
		return CachedStrings[692] ?? DecodeAndCache(692, 14527, 20);
	}

	public static string Text693()
	{
		// Text693 adds 198 to 14547, giving 14745, and Text694 then adds 23 to reach 14768.
		return CachedStrings[693] ?? DecodeAndCache(693, 14547, 198);
	}

	public static string Text694()
	{
		return CachedStrings[694] ?? DecodeAndCache(694, 14745, 23);
	}

	public static string Text695()
	{
		return CachedStrings[695] ?? DecodeAndCache(695, 14768, 51);
	}

	public static string Text696()
	{
		return CachedStrings[696] ?? DecodeAndCache(696, 14819, 18);
	}

	public static string Text697()
	{
		return CachedStrings[697] ?? DecodeAndCache(697, 14837, 13);
	}

	public static string Text698()
	{
		return CachedStrings[698] ?? DecodeAndCache(698, 14850, 12);
	}

	public static string Text699()
	{
		return CachedStrings[699] ?? DecodeAndCache(699, 14862, 15);
	}

	public static string Text700()
	{
		return CachedStrings[700] ?? DecodeAndCache(700, 14877, 20);
	}

	public static string Text701()
	{
		return CachedStrings[701] ?? DecodeAndCache(701, 14897, 9);
	}

	public static string Text702()
	{
		return CachedStrings[702] ?? DecodeAndCache(702, 14906, 7);
	}

	public static string Text703()
	{
		return CachedStrings[703] ?? DecodeAndCache(703, 14913, 20);
	}

	public static string Text704()
	{
		return CachedStrings[704] ?? DecodeAndCache(704, 14933, 23);
	}

	public static string Text705()
	{
		return CachedStrings[705] ?? DecodeAndCache(705, 14956, 58);
	}

	public static string Text706()
	{
		// Text706 adds 54 to 15014, giving 15068 for Text707.
		return CachedStrings[706] ?? DecodeAndCache(706, 15014, 54);
	}

	public static string Text707()
	{
		return CachedStrings[707] ?? DecodeAndCache(707, 15068, 27);
	}

	public static string Text708()
	{
		// Text708 adds 100 to 15095, giving 15195, and Text709 then adds 79 to reach 15274.
		return CachedStrings[708] ?? DecodeAndCache(708, 15095, 100);
	}

	public static string Text709()
	{
		return CachedStrings[709] ?? DecodeAndCache(709, 15195, 79);
	}

	public static string Text710()
	{
		// Text710 adds 50 to 15274, giving 15324 for Text711.
		return CachedStrings[710] ?? DecodeAndCache(710, 15274, 50);
	}

	public static string Text711()
	{
		return CachedStrings[711] ?? DecodeAndCache(711, 15324, 63);
	}

	public static string Text712()
	{
		return CachedStrings[712] ?? DecodeAndCache(712, 15387, 14);
	}

	public static string Text713()
	{
		return CachedStrings[713] ?? DecodeAndCache(713, 15401, 5);
	}

	public static string Text714()
	{
		return CachedStrings[714] ?? DecodeAndCache(714, 15406, 11);
	}

	public static string Text715()
	{
		return CachedStrings[715] ?? DecodeAndCache(715, 15417, 29);
	}

	public static string Text716()
	{
		return CachedStrings[716] ?? DecodeAndCache(716, 15446, 17);
	}

	public static string Text717()
	{
		// Text717 adds 43 to 15463, giving 15506. Text723 passes the same 43 later, taking 15559
		// to 15602.
		return CachedStrings[717] ?? DecodeAndCache(717, 15463, 43);
	}

	public static string Text718()
	{
		return CachedStrings[718] ?? DecodeAndCache(718, 15506, 40);
	}

	public static string Text719()
	{
		return CachedStrings[719] ?? DecodeAndCache(719, 15546, 4);
	}

	public static string Text720()
	{
		return CachedStrings[720] ?? DecodeAndCache(720, 15550, 3);
	}

	public static string Text721()
	{
		return CachedStrings[721] ?? DecodeAndCache(721, 15553, 5);
	}

	public static string Text722()
	{
		// Text722 passes 1, moving the sum from 15558 to 15559.
		return CachedStrings[722] ?? DecodeAndCache(722, 15558, 1);
	}

	public static string Text723()
	{
		return CachedStrings[723] ?? DecodeAndCache(723, 15559, 43);
	}

	public static string Text724()
	{
		// Text724 through Text726 pass 1 each, giving 15602, 15603 and 15604, and Text727 starts
		// at 15605.
		return CachedStrings[724] ?? DecodeAndCache(724, 15602, 1);
	}

	public static string Text725()
	{
		return CachedStrings[725] ?? DecodeAndCache(725, 15603, 1);
	}

	public static string Text726()
	{
		return CachedStrings[726] ?? DecodeAndCache(726, 15604, 1);
	}

	public static string Text727()
	{
		// Text727 through Text736 are ten accessors that pass 4. Text736 starts at 15605 + 4 × 9 =
		// 15641, and 15641 + 4 = 15645 starts Text737.
		return CachedStrings[727] ?? DecodeAndCache(727, 15605, 4);
	}

	public static string Text728()
	{
		return CachedStrings[728] ?? DecodeAndCache(728, 15609, 4);
	}

	public static string Text729()
	{
		return CachedStrings[729] ?? DecodeAndCache(729, 15613, 4);
	}

	public static string Text730()
	{
		return CachedStrings[730] ?? DecodeAndCache(730, 15617, 4);
	}

	public static string Text731()
	{
		return CachedStrings[731] ?? DecodeAndCache(731, 15621, 4);
	}

	public static string Text732()
	{
		return CachedStrings[732] ?? DecodeAndCache(732, 15625, 4);
	}

	public static string Text733()
	{
		return CachedStrings[733] ?? DecodeAndCache(733, 15629, 4);
	}

	public static string Text734()
	{
		return CachedStrings[734] ?? DecodeAndCache(734, 15633, 4);
	}

	public static string Text735()
	{
		return CachedStrings[735] ?? DecodeAndCache(735, 15637, 4);
	}

	public static string Text736()
	{
		return CachedStrings[736] ?? DecodeAndCache(736, 15641, 4);
	}

	public static string Text737()
	{
		// Text737 adds 42 to 15645, giving 15687 for Text738.
		return CachedStrings[737] ?? DecodeAndCache(737, 15645, 42);
	}

	public static string Text738()
	{
		return CachedStrings[738] ?? DecodeAndCache(738, 15687, 30);
	}

	public static string Text739()
	{
		return CachedStrings[739] ?? DecodeAndCache(739, 15717, 35);
	}

	public static string Text740()
	{
		return CachedStrings[740] ?? DecodeAndCache(740, 15752, 7);
	}

	public static string Text741()
	{
		return CachedStrings[741] ?? DecodeAndCache(741, 15759, 19);
	}

	public static string Text742()
	{
		return CachedStrings[742] ?? DecodeAndCache(742, 15778, 39);
	}

	public static string Text743()
	{
		return CachedStrings[743] ?? DecodeAndCache(743, 15817, 24);
	}

	public static string Text744()
	{
		return CachedStrings[744] ?? DecodeAndCache(744, 15841, 37);
	}

	public static string Text745()
	{
		return CachedStrings[745] ?? DecodeAndCache(745, 15878, 13);
	}

	public static string Text746()
	{
		// Text746 adds 54 to 15891, giving 15945 for Text747.
		return CachedStrings[746] ?? DecodeAndCache(746, 15891, 54);
	}

	public static string Text747()
	{
		return CachedStrings[747] ?? DecodeAndCache(747, 15945, 16);
	}

	public static string Text748()
	{
		return CachedStrings[748] ?? DecodeAndCache(748, 15961, 10);
	}

	public static string Text749()
	{
		return CachedStrings[749] ?? DecodeAndCache(749, 15971, 34);
	}

	public static string Text750()
	{
		return CachedStrings[750] ?? DecodeAndCache(750, 16005, 12);
	}

	public static string Text751()
	{
		// Text751 adds 59 to 16017, giving 16076 for Text752.
		return CachedStrings[751] ?? DecodeAndCache(751, 16017, 59);
	}

	public static string Text752()
	{
		return CachedStrings[752] ?? DecodeAndCache(752, 16076, 12);
	}

	public static string Text753()
	{
		// Text753 adds 416 to 16088, giving 16504, the second largest step here.
		return CachedStrings[753] ?? DecodeAndCache(753, 16088, 416);
	}

	public static string Text754()
	{
		return CachedStrings[754] ?? DecodeAndCache(754, 16504, 15);
	}

	public static string Text755()
	{
		// Text755 passes 1 and Text756 passes 2, moving the sum from 16519 to 16520, then to
		// 16522.
		return CachedStrings[755] ?? DecodeAndCache(755, 16519, 1);
	}

	public static string Text756()
	{
		return CachedStrings[756] ?? DecodeAndCache(756, 16520, 2);
	}

	public static string Text757()
	{
		return CachedStrings[757] ?? DecodeAndCache(757, 16522, 39);
	}

	public static string Text758()
	{
		return CachedStrings[758] ?? DecodeAndCache(758, 16561, 7);
	}

	public static string Text759()
	{
		return CachedStrings[759] ?? DecodeAndCache(759, 16568, 11);
	}

	public static string Text760()
	{
		return CachedStrings[760] ?? DecodeAndCache(760, 16579, 9);
	}

	public static string Text761()
	{
		return CachedStrings[761] ?? DecodeAndCache(761, 16588, 13);
	}

	public static string Text762()
	{
		return CachedStrings[762] ?? DecodeAndCache(762, 16601, 11);
	}

	public static string Text763()
	{
		return CachedStrings[763] ?? DecodeAndCache(763, 16612, 14);
	}

	public static string Text764()
	{
		return CachedStrings[764] ?? DecodeAndCache(764, 16626, 6);
	}

	public static string Text765()
	{
		return CachedStrings[765] ?? DecodeAndCache(765, 16632, 5);
	}

	public static string Text766()
	{
		// Text766 adds 33 to 16637, giving 16670, and Text767 then adds 48 to reach 16718.
		return CachedStrings[766] ?? DecodeAndCache(766, 16637, 33);
	}

	public static string Text767()
	{
		return CachedStrings[767] ?? DecodeAndCache(767, 16670, 48);
	}

	public static string Text768()
	{
		// Text768 adds 63 to 16718, giving 16781 for Text769.
		return CachedStrings[768] ?? DecodeAndCache(768, 16718, 63);
	}

	public static string Text769()
	{
		return CachedStrings[769] ?? DecodeAndCache(769, 16781, 48);
	}

	/// <summary>
	/// Text770 closes the run: 16829 + 60 = 16889, which exceeds every second argument used by
	/// these accessors. An accessor placed after it would take 16889 to keep the running sum
	/// unbroken.
	/// </summary>
	public static string Text770()
	{
		// CachedStrings must accept index 770, the highest index read by these accessors.
		return CachedStrings[770] ?? DecodeAndCache(770, 16829, 60);
	}
}
