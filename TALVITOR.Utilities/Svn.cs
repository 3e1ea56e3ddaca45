/*
 * Wraps one shared SharpSvn client as a singleton and exposes the Subversion operations the
 * program uses: credentials, update, add and commit of working-copy files, revision and date
 * queries, and remote copy, delete and checkout. Working-copy methods first ask the client for the
 * file's repository URI and treat a null URI as not under version control. URL-based methods turn
 * strings into targets through createUri. Failures are reported by throwing AssertionViolated
 * through Assert.
 */
using sioException = System.IO.IOException;
using NET = System.Net;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using SharpSvn;

namespace TALVITOR.Utilities
{
    public class Svn : Singleton<Svn>
    {
        #region Private member and constants
        /// <summary>
        /// Created once in the private constructor and used by every public method except
        /// GetCurrentRevision, which uses its own working-copy client.
        /// </summary>
        private SvnClient _svnClient;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        private Svn()
        {
            // instanciation of the singleton
            _svnClient = new SvnClient();
        }
        #endregion

        #region Public methods
        /// <summary>
        /// load the credentials form fName
        /// 
        /// user name and password are stored in 2 successive lines
        /// </summary>
        /// <param name="fName"></param>
        public void SetCredentials(string fName)
        {
            string user = null;
            string password = null;
            StreamReader reader = null;

            try
            {
                reader = new StreamReader(fName);

                // Only the first two lines are read: user, then password, each trimmed. An empty
                // line leaves its value null, which the overload below rejects with
                // AssertionViolated.
                string strRead = reader.ReadLine().Trim();
                if (!string.IsNullOrEmpty(strRead))
                    user = strRead;

                strRead = reader.ReadLine().Trim();
                if (!string.IsNullOrEmpty(strRead))
                    password = strRead;

                SetCredentials(user, password);

            }
            finally
            {
                // The reader is closed even when SetCredentials throws.
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// store the user name and password
        /// </summary>
        /// <param name="user"></param>
        /// <param name="password"></param>
        public void SetCredentials(string user, string password)
        {
            Assert.IsTrue(user != null && password != null,
                "SVN: Invalid credential");

            // Drops the client's earlier authentication settings before the new default
            // credentials are set, so later operations authenticate with this user and password.
            _svnClient.Authentication.Clear();
            _svnClient.Authentication.DefaultCredentials = new NET.NetworkCredential(user, password);
        }

        /// <summary>
        /// updates the file path to revision rev
        /// runs 'svn up -r<rev> path'
        /// </summary>
        /// <param name="fName"></param>
        /// <param name="rev"></param>
        public void UpdateToRevision(string fName, long rev)
        {
            Uri uri = _svnClient.GetUriFromWorkingCopy(fName);
            // A null URI means fName is not in a working copy; the update is then skipped without
            // error.
            if (uri != null)
            {
                SvnUpdateArgs updArg = new SvnUpdateArgs();
                updArg.Revision = rev;

                _svnClient.Update(fName, updArg);
            }
        }

        /// <summary>
        /// Adds fName in case it is not under version control
        /// and commits the resulting changes to svn
        /// </summary>
        /// <param name="fName"></param>
        /// <param name="logMsg"></param>
        /// <returns></returns>
        public long AddAndCommit(string fName, string logMsg)
        {
            Uri uri = _svnClient.GetUriFromWorkingCopy(fName);

            // An unversioned file is scheduled for addition so that the Commit below includes it;
            // Commit looks the URI up again afterwards.
            if (uri == null)
            {
                _svnClient.Add(fName);
            }

            return Commit(fName, logMsg);
        }

        /// <summary>
        /// Commits the resulting changes to svn rev
        /// </summary>
        /// <param name="fName"></param>
        /// <param name="logMsg"></param>
        /// <returns></returns>
        public long Commit(string fName, string logMsg)
        {
            Uri uri = _svnClient.GetUriFromWorkingCopy(fName);

            if (uri != null)
            {
                SvnCommitResult rslt;
                SvnCommitArgs CmtArgs = new SvnCommitArgs();
                CmtArgs.LogMessage = logMsg;

                if (_svnClient.Commit(fName, CmtArgs, out rslt)
                    && rslt != null)
                {
                    return rslt.Revision;
                }
                else
                {
                    // in some occasions, the Commit() return false
                    // while commited effectively.
                    // retrieve the last revision as last resort
                    SvnTarget tgt = SvnTarget.FromUri(uri);
                    SvnInfoEventArgs info;
                    // Reads info for the repository URL, so the returned revision comes from the
                    // server's view of the path rather than the local file.
                    _svnClient.GetInfo(tgt, out info);

                    return info.Revision;
                }
            }

            // 0 means fName has no working-copy URI, as distinct from the -1 returned by
            // GetCurrentRevision.
            return 0;
        }

        /// <summary>
        /// returns the current revision for the file
        /// </summary>
        /// <param name="fName"></param>
        /// <returns></returns>
        public long GetCurrentRevision(string fName)
        {
            // A separate working-copy client is created here and disposed at the end of the block.
            using (SvnWorkingCopyClient svnWorkingClient = new SvnWorkingCopyClient())
            {
                SvnWorkingCopyVersion version;

                if (svnWorkingClient.GetVersion(fName, out version))
                {
                    // version.End is the highest revision in the working-copy range; for a mixed
                    // range of 10:12 it returns 12.
                    return version.End;
                }
            }

            // -1 when the path's version cannot be read.
            return -1;
        }

        /// <summary>
        /// returns all the revision for the file
        /// </summary>
        /// <param name="fName"></param>
        /// <returns></returns>
        public long[] GetRevisions(string fName)
        {
            SvnTarget repUri = null;
            // The full path is used only to check that a target can be formed; the log itself is
            // requested with fName as given.
            SvnTarget.TryParse(Path.GetFullPath(fName), out repUri);


            if (repUri != null)
            {
                Collection<SvnLogEventArgs> collArgs;


                _svnClient.GetLog(fName, out collArgs);

                // One revision per log entry, in the order GetLog returns them.
                return collArgs.Select(x => x.Revision).ToArray();
            }

            // When no target could be parsed, the result is a one-element array holding 0 rather
            // than an empty array.
            return new long[1];
        }

        /// <summary>
        /// Returns null instead of throwing for a null or malformed string and writes the reason to
        /// the console; callers test for null and usually assert on it.
        /// </summary>
        private Uri createUri(string strUri)
        {
            Uri uri = null;

            try
            {
                uri = new Uri(strUri);

            }
            catch (ArgumentNullException)
            {
                Console.WriteLine("Uri error:  URI cannot be null.");
            }
            catch (UriFormatException e)
            {
                Console.WriteLine("Uri error for {0}:  {1}",
                                strUri, e.Message);
            }

            return uri;
        }

        private SvnTarget createSvnTarget(string strUri)
        {
            SvnTarget svnTarget = null;
            Uri uri = createUri(strUri);

            if (uri != null)
            {
                svnTarget = SvnTarget.FromUri(uri);
            }

            return svnTarget;
        }
        /// <summary>
        /// URI-typed variant of createSvnTarget with the same null-on-failure rule, needed because
        /// CheckOut takes an SvnUriTarget.
        /// </summary>
        private SvnUriTarget createSvnUriTarget(string strUri)
        {
            SvnUriTarget svnTarget = null;
            Uri uri = createUri(strUri);

            if (uri != null)
            {
                svnTarget = new SvnUriTarget(uri);
            }

            return svnTarget;
        }

        /// <summary>
        /// Shared by GetRevision and GetDateTime. It throws AssertionViolated when the string is
        /// not a URI or the info call fails, so callers read args only after a successful lookup.
        /// </summary>
        private void GetRepositoryInfo(string source, out SvnInfoEventArgs args)
        {
            SvnTarget svnSource = createSvnTarget(source);

            Assert.IsTrue(svnSource != null, "SVN: Unable to create SVN args {0}", source);

            bool result = _svnClient.GetInfo(svnSource, out args);
            Assert.IsTrue(result, "SVN: Unable to access the SVN Repository {0}", svnSource);
        }

        public long GetRevision(string source)
        {
            SvnInfoEventArgs infoArgs;

            GetRepositoryInfo(source, out infoArgs);
            return infoArgs.Revision;
        }

        public DateTime GetDateTime(string source)
        {
            SvnInfoEventArgs infoArgs;

            GetRepositoryInfo(source, out infoArgs);

            // Time of the last change to the target, not the time of the query.
            return infoArgs.LastChangeTime;
        }

        public void Copy(string source, string destination, string logMsg)
        {
            SvnTarget svnSource = createSvnTarget(source);
            Uri svnDestUri = createUri(destination);

            Assert.IsTrue(svnSource != null, "SVN: Unable to create SVN args {0}", source);
            Assert.IsTrue(svnDestUri != null, "SVN: Unable to create SVN args {0}", destination);

            if (svnSource != null && svnDestUri != null)
            {
                SvnCopyArgs CopyArgs = new SvnCopyArgs();
                CopyArgs.LogMessage = logMsg;

                // RemoteCopy works on repository URLs and commits directly with logMsg; a false
                // result throws AssertionViolated.
                Assert.IsTrue(
                    _svnClient.RemoteCopy(svnSource,
                                    svnDestUri,
                                    CopyArgs),
                                    "SVN: Unable to copy {0} to {1}",
                                    svnSource,
                                    svnDestUri);
            }
        }

        public void Delete(string destination, string logMsg)
        {
            Uri svnDestUri = createUri(destination);

            Assert.IsTrue(svnDestUri != null, "SVN: Unable to create SVN args {0}", destination);

            if (svnDestUri != null)
            {
                SvnDeleteArgs DeleteArgs = new SvnDeleteArgs();
                DeleteArgs.LogMessage = logMsg;

                // Deletes directly in the repository and commits with logMsg, without a working
                // copy.
                Assert.IsTrue(
                    _svnClient.RemoteDelete(svnDestUri,
                                    DeleteArgs),
                                    "SVN: Unable to delete {0}",
                                    svnDestUri);
            }
        }

        public void CheckOut(string source, string destination)
        {
            SvnUriTarget svnSource = createSvnUriTarget(source);

            Assert.IsTrue(svnSource != null, "SVN: Unable to create SVN args {0}", source);

            // destination is the local path of the new working copy.
            bool result = _svnClient.CheckOut(svnSource, destination);

            Assert.IsTrue(result, "SVN: Unable to checkout {0} to {1}", svnSource, destination);
        }
        #endregion
    }
}
