/*
 * Carries one winning record: the prize and candidate it links by id, the round and the position
 * within that round, a void flag, a win time, and display copies of the prize name, candidate name
 * and image, so the record can be shown without resolving the ids. Setters store values with no
 * checks or change events.
 */
using App.Text;

namespace Carousel
{
    /// <summary>
    /// 中奖记录模型
    /// </summary>
    public class DrawWinner
    {
        private int _id;
        private int _prizeId;
        private int _candidateId;
        /// <summary>
        /// Round and sequence both start at 1, so an unset record reads as the first draw of the
        /// first round.
        /// </summary>
        private int _roundNumber = 1;
        private int _sequenceNumber = 1;
        private bool _isVoid = false;
        /// <summary>
        /// WonAt is kept as text; nothing in this class parses it or checks its format.
        /// </summary>
        private string _wonAt = StringTable.StringAt4();
        private string _prizeName = StringTable.StringAt4();
        private string _candidateName = StringTable.StringAt4();
        private string _candidateImage = StringTable.StringAt4();

        public int Id
        {
            get => _id;
            set => _id = value;
        }

        public int PrizeId
        {
            get => _prizeId;
            set => _prizeId = value;
        }

        public int CandidateId
        {
            get => _candidateId;
            set => _candidateId = value;
        }

        public int RoundNumber
        {
            get => _roundNumber;
            set => _roundNumber = value;
        }

        public int SequenceNumber
        {
            get => _sequenceNumber;
            set => _sequenceNumber = value;
        }

        public bool IsVoid
        {
            get => _isVoid;
            set => _isVoid = value;
        }

        public string WonAt
        {
            get => _wonAt;
            set => _wonAt = value;
        }

        public string PrizeName
        {
            get => _prizeName;
            set => _prizeName = value;
        }

        public string CandidateName
        {
            get => _candidateName;
            set => _candidateName = value;
        }

        public string CandidateImage
        {
            get => _candidateImage;
            set => _candidateImage = value;
        }
    }
}
