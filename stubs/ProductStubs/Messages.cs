// Stand-ins for the product's message types that the licensing channel carries: a survey answer
// (UI), an incident record (SBACipolla) and a detection (Telem). Only the fields it reads.
using Google.Protobuf.WellKnownTypes;

namespace UI
{
    public class SurveyResponse
    {
        public int Score { get; set; }
        public string Complaint { get; set; }
    }
}

namespace SBACipolla
{
    public class IncidentStatus
    {
        public Timestamp IncidentTimeUTC { get; set; }
        public bool IsUnquarantined { get; set; }
        public int NumOfQuarantinedFiles { get; set; }
        public string TriggeredBy { get; set; }
        public string ProtectionName { get; set; }
        public Trigger Trigger { get; set; }
    }

    /// <summary>
    /// The process or file that set off an incident.
    /// </summary>
    public class Trigger
    {
        public string ProcessName { get; set; }
        public string FilePath { get; set; }
        public string Hash { get; set; }
    }
}

namespace Telem
{
    public class Detection
    {
        public SBACipolla.IncidentStatus IncidentStatus { get; set; }
    }
}
