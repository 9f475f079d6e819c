namespace LandaLio
{
    //Error codes written by the handlers, valued like the codes ExchangeDirect and the other handlers write for the same cases
    public enum ReturnCode
    {
        FieldUnsupported = -1101,       //The field is not supported for this record type
        FieldROnly = -1096,             //The field is read only
        ObjectNotFound = -1022,         //No field found with the given name
        InvalidParameter = -4,          //Invalid parameter passed by the caller
        cse_OtherError = -400,          //An exception was encountered
        ItemSaveFailed = -400           //The record could not be saved (reported like any other exception on save)
    }
}
