/*
 * Script kinds with implicit values 0 to 3; DatabaseQuery is the default.
 */
namespace Core.Enums;

public enum ScriptType
{
    DatabaseQuery, SboDocumentInsert, SboDocumentUpdate, SboDocumentDelete
}
