/*
 * One line to speak, with its speaker index and options.
 */
namespace LogWatcher
{
    class QueueData
    {
        public string Text { get; set; }
        public int SpeakerIndex { get; set; }
        public string Options { get;set; }
    }
}
