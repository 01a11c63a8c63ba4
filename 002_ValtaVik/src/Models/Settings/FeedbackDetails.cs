/*
 * Serializable record of a feedback value, its comment and when it was given.
 */
using System;

namespace ValtaVik.Models.Settings
{
    [Serializable]
    public class FeedbackDetails
    {
        public int FeedbackGiven { get; set; }
        public string FeedbackComment { get; set; }
        public DateTime FeedbackTime { get; set; }
    }
}
