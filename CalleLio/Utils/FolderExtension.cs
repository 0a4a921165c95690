/*
 * Provides folder deletion that keeps going past individual failures, and a folder-creation helper
 * that logs IO errors instead of throwing them.
 */
using CalleLio.Logging;

namespace CalleLio.Utils;

public static class FolderExtension
{
    public static void DeleteFolder(string dirPath)
    {
        if (!Directory.Exists(dirPath))
        {
            return;
        }

        var original = dirPath;
        var stack = new Stack<string>();
        stack.Push(original);
        var exceptions = new List<Exception>();
        var folders = new List<string>();

        // Walks the tree depth-first with an explicit stack, deleting each folder's files and
        // recording folders in visit order, so every parent appears before its children.
        while (stack.Any())
        {
            var target = stack.Pop();
            folders.Add(target);

            try
            {
                var files = Directory.GetFiles(target);
                foreach (var file in files)
                {
                    try
                    {
                        // Attributes are reset first so read-only files can be deleted.
                        File.SetAttributes(file, FileAttributes.Normal);
                        File.Delete(file);
                    }
                    catch (Exception e)
                    {
                        exceptions.Add(e);
                    }
                }
            }
            catch (Exception e)
            {
                exceptions.Add(e);
            }

            try
            {
                var childDirs = Directory.GetDirectories(target);
                foreach (var childDir in childDirs)
                {
                    stack.Push(childDir);
                }
            }
            catch (Exception e)
            {
                exceptions.Add(e);
            }
        }

        try
        {
            // Deleting in reverse visit order removes children before parents. Each call is also
            // recursive, so an earlier failure can be covered when an ancestor is deleted later.
            for (var i = folders.Count - 1; i >= 0; i--)
            {
                try
                {
                    Directory.Delete(folders[i], true);
                }
                catch (Exception e)
                {
                    exceptions.Add(e);
                }
            }

            if (Directory.Exists(original))
            {
                Directory.Delete(original, true);
            }
        }
        catch (Exception e)
        {
            exceptions.Add(e);
        }

        // Every failure is collected and logged once as an AggregateException; none is rethrown to
        // the caller.
        if (exceptions.Any())
        {
            Log.Error("Error when DeleteFolder", new AggregateException(exceptions));
        }
    }

    public static string EnsureDirectoryExisting(string directory)
    {
        if (!Directory.Exists(directory))
        {
            // Only IOException is caught, so other errors such as access denial propagate. After a
            // logged failure the path is still returned.
            try
            {
                Directory.CreateDirectory(directory);
            }
            catch (IOException e)
            {
                Log.Error("创建目录" + directory + "失败!", e);
            }
        }

        return directory;
    }
}
