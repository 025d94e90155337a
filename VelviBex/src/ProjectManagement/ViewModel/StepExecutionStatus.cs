/*
 * Carries one step's outcome: a success flag, an error category, message text and the maximum for
 * progress display.
 */
namespace VelviBex.ProjectManagement.ViewModel
{
    class StepExecutionStatus
    {

        public enum ErrorStatus {noError, projectEmpty, projectErrorLoading }

        public ErrorStatus Status { get; set; }

        public bool Success { get; set; }
    
        public string Message { get; set; }

        public int ProgressMax { get; set; }
    }
}
