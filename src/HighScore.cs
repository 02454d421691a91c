/*
 * Holds one high-score entry (name, score, gender flag), set only by the constructor and read
 * through properties.
 */
using Sims3.SimIFace;

namespace Sims3.Store.Objects
{
	/// <summary>
	/// This structure for high scores.
	/// </summary>
	[Persistable]
	[RuntimeExport]
	public struct HighScore
	{
        public string SimName
        {
            get {return mSimName;}
        }
		public int Score {
			get {return mScore;}
		}

        public bool IsFemale
        {
            get { return mIsFemale; }
        }
		
        /// <summary>
        /// A default struct leaves mSimName null, so this is false; a null name passed to the
        /// constructor also gives false, whatever the score.
        /// </summary>
        public bool HasRecord
		{
			get { return mSimName != null;}
		}

        public HighScore(int score, string simName, bool isFemale)
        {
            mSimName = simName;
            mScore = score;
            mIsFemale = isFemale;
        }

        #region Private member variables
        private string mSimName;
        private int mScore;
        private bool mIsFemale;
        #endregion
	}
}
