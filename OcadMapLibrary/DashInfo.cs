/*
 * Holds six dash parameters as plain settable values: main length and gap, a secondary gap, an end
 * length and gap, and a minimum gap count. The class only stores them and offers a copy; nothing
 * here checks them, so no range is enforced.
 */
namespace OcadMapLibrary
{
    public class DashInfo
    {
        private double dashMainLength;
        public double DashMainLength
        {
            get { return dashMainLength; }
            set { dashMainLength = value; }
        }

        private double dashMainGap;
        public double DashMainGap
        {
            get { return dashMainGap; }
            set { dashMainGap = value; }
        }

        private double dashSecondaryGap;
        public double DashSecondaryGap
        {
            get { return dashSecondaryGap; }
            set { dashSecondaryGap = value; }
        }

        private double dashEndLength;
        public double DashEndLength
        {
            get { return dashEndLength; }
            set { dashEndLength = value; }
        }

        private double dashEndGap;
        public double DashEndGap
        {
            get { return dashEndGap; }
            set { dashEndGap = value; }
        }

        private int minNumGaps;
        public int MinNumGaps
        {
            get { return minNumGaps; }
            set { minNumGaps = value; }
        }

        /// <summary>
        /// Copies all six values into a new instance; since each is a double or an int, changing
        /// the copy leaves this object untouched.
        /// </summary>
        public DashInfo Clone()
        {
            DashInfo clone = new DashInfo();
            clone.DashEndGap = this.DashEndGap;
            clone.DashEndLength = this.DashEndLength;
            clone.DashMainGap = this.DashMainGap;
            clone.DashMainLength = this.DashMainLength;
            clone.DashSecondaryGap = this.DashSecondaryGap;
            clone.MinNumGaps = this.MinNumGaps;
            return clone;
        }
    }

}
