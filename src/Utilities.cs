/*
 * Result codes from the send component and acknowledgement codes for requests; ErrorSendingAck is
 * an alias with the same value, 3, as ErrorSendingData.
 */
namespace InsiteCssService.Helper
{
    public enum ErrorCode
    {
        ErrorSuccess = 0,
        ErrorLoadingConfigInfo,
        ErrorRetrievingAuthToken,
        ErrorSendingData,
        ErrorSendingAck = ErrorSendingData
    }

    public enum CSSRequestAcknowledgeCode
    {
        Accepted, 
        NotAccepted_OtherCSSRequestSelected, 
        NotAccepted_ActiveRequestFound, 
        NotAccepted_COREI, 
        NotAccepted_RomBoot_Seeded_FootPrint, 
        NotAccepted_InvalidCSSArguments, 
        Accepted_NoWorkOrder, 
        NotAccepted_DataNotAvailable,
        NotAccepted_DuplicateJO
    }
}
