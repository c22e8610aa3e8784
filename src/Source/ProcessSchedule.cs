/*
 * One daily start time as text, hours then minutes.
 */
namespace PBCall
{
    class ProcessSchedule
    {
        public string StartTime;
    }
}
