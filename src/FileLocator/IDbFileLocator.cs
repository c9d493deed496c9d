/*
 * Gives a database's file name, its directory and the full path that connections open.
 */
namespace PribeRix.DataAccess.FileLocator
{
    public interface IDbFileLocator
    {
        string DbFileName { get; }
        string DirectoryPath { get; }
        string FullPath { get; }
    }
}
