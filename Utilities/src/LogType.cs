/*
 * Lists the kinds of log output: file or email.
 */
namespace Utilities
{
    public enum LogType
    {
        File, 
        Email
    }

}
