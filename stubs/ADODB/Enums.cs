// Replaces the ADODB COM library (Microsoft ActiveX Data Objects): the enums the add-in uses, with ADO's numeric values.
namespace ADODB
{
    public enum ObjectStateEnum
    {
        adStateClosed = 0,
        adStateOpen = 1
    }

    public enum CursorTypeEnum
    {
        adOpenKeyset = 1,
        adOpenDynamic = 2,
        adOpenStatic = 3
    }

    public enum LockTypeEnum
    {
        adLockReadOnly = 1,
        adLockPessimistic = 2,
        adLockOptimistic = 3
    }

    // ADO's DataTypeEnum values are the OLE DB DBTYPE values, which System.Data.OleDb.OleDbType also uses.
    public enum DataTypeEnum
    {
        adSmallInt = 2,
        adInteger = 3,
        adDouble = 5,
        adDate = 7,
        adTinyInt = 16,
        adNumeric = 131,
        adDBTime = 134,
        adDBTimeStamp = 135,
        adVarWChar = 202
    }

    public enum ParameterDirectionEnum
    {
        adParamInput = 1
    }
}
