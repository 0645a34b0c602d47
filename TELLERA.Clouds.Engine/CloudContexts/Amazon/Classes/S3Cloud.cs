/*
 * Moves files between the local disk and one S3 bucket through the AWS SDK client and
 * configuration held by the base class. It uploads a file whole or in parts, reads byte ranges,
 * downloads in pieces, deletes keys, lists objects as a folder tree and probes write, read and
 * delete rights. Most network steps run inside CloudSessionHelper.DoInAttempt with a retry list
 * and a BreakVar check, so a lambda may run more than once and must rebuild its own request state.
 * Uploads first pick a strategy in CreateUploadStrategy and finish by comparing remote and local
 * sizes. Listing fetches a flat key list, builds a Knot tree in Structurize, then ParseKnots
 * flattens the requested level.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Text;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using TELLERA.Clouds.Engine.CloudContexts.Amazon.Enums;
using TELLERA.Clouds.Engine.CloudContexts.Common.Classes;
using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;
using TELLERA.Clouds.Engine.CloudProvider.Classes;
using TELLERA.Clouds.Engine.CloudProvider.Enums;
using TELLERA.Clouds.Engine.Core.Classes;
using TELLERA.Clouds.Engine.Core.Exceptions;
using TELLERA.Clouds.Engine.Core.Helpers;
using TELLERA.Clouds.Engine.Core.Interfaces;
using TELLERA.Clouds.Engine.Properties;

namespace TELLERA.Clouds.Engine.CloudContexts.Amazon.Classes
{
    public class S3Cloud: S3BaseCloud, ICloudContext
    {
        #region constructor

        public S3Cloud(S3CloudConfig config, ICloudLogger logger)
            : base(config, logger)
        {
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Starts a multipart upload and sends the parts one after another, each under its own
        /// retry, keeping every part's number and ETag in order for CompleteMultipartUpload. On any
        /// exception the upload is aborted, so S3 drops the parts already stored, and the error is
        /// rethrown; an S3 access-denied code becomes AccessDeniedCloudException.
        /// </summary>
        private void UploadPartials( string localFile, string remoteFile, int partCount, ICloudProgressCalculator progress )
        {
            // Kept outside the try: if starting fails there is no upload ID, so there is nothing
            // to abort.
            InitiateMultipartUploadResponse multipartUploadResponse = StartMultipartUpload(remoteFile);

            List<PartETag> partTags = new List<PartETag>();

            try
            {

                long uploadedSize = 0;
                // S3 numbers parts from 1, not 0.
                int partNumber = 1;
                long fileSize = localFile.GetFileSize();
                // Ceiling division, so the parts never outnumber partCount, and no part but the
                // last is smaller than S3's minimum.
                long partSize = Math.Max(Config.MinPartSize, (fileSize + partCount - 1) / partCount);

                while (uploadedSize < fileSize)
                {
                    // The parts are cut from the share computed above, and only the last one is
                    // trimmed to what remains: 10 bytes over 3 parts gives 4, 4 and 2.
                    partSize = Math.Min(partSize, fileSize - uploadedSize);

                    // The lambda reads partNumber, uploadedSize and partSize when it runs, and
                    // they change only after this call returns, so every retry sends the same part
                    // again.
                    UploadPartResponse uploadResponse =
                        CloudSessionHelper.DoInAttempt(() => UploadPart(localFile, remoteFile, multipartUploadResponse, partNumber, uploadedSize, partSize, progress), Logger,
                                             () => BreakVar,
                                             Attempts,
                                             OnConnectionAttempt );

                    // CompleteMultipartUpload needs every part's number and ETag.
                    partTags.Add(new PartETag(uploadResponse.PartNumber, uploadResponse.ETag));

                    uploadedSize += partSize;
                    partNumber++;

                    // The break flag is checked only between parts; the AbortCloudException thrown
                    // here is caught below, which aborts the multipart upload.
                    if( BreakVar )
                    {
                        throw new AbortCloudException(string.Format( Resources.DoUpload___0___upload_is_aborted_, remoteFile ));
                    }
                }

                CompleteMultipartUploadRequest completeRequest = new CompleteMultipartUploadRequest
                {
                    BucketName = Config.Bucket,
                    Key = remoteFile,
                    UploadId = multipartUploadResponse.UploadId,
                    PartETags = partTags
                };

                Client.CompleteMultipartUpload(completeRequest);
            }
            catch (AmazonS3Exception e)
            {
                AbortMultipartUploadRequest abortMPURequest = new AbortMultipartUploadRequest
                {
                    BucketName = Config.Bucket,
                    Key = remoteFile,
                    UploadId = multipartUploadResponse.UploadId
                };
                Client.AbortMultipartUpload(abortMPURequest);

                if( e.ErrorCode == ErrorCodeAccessDenied )
                {
                    throw new AccessDeniedCloudException( e );
                }
                else
                {
                    throw;
                }
            }
            catch( Exception )
            {
                AbortMultipartUploadRequest abortMPURequest = new AbortMultipartUploadRequest
                {
                    BucketName = Config.Bucket,
                    Key = remoteFile,
                    UploadId = multipartUploadResponse.UploadId
                };
                Client.AbortMultipartUpload(abortMPURequest);
                throw;
            }
        }

        /// <summary>
        /// Sends one slice of the local file: PartSize bytes read from FilePosition, tagged with
        /// the upload ID and part number. Progress is reported to the calculator as byte increments
        /// while the slice streams.
        /// </summary>
        private UploadPartResponse UploadPart( string localFile,
                                               string remoteFile,
                                               InitiateMultipartUploadResponse multipartUploadResponse,
                                               int partNumber,
                                               long uploadedSize,
                                               long partSize,
                                               ICloudProgressCalculator progress )
        {
            Logger.Info( $"Part {partNumber} of '{localFile}' file uploads ({uploadedSize} bytes) " );

            UploadPartRequest uploadRequest = new UploadPartRequest
            {
                BucketName = Config.Bucket,
                Key = remoteFile,
                UploadId = multipartUploadResponse.UploadId,
                PartNumber = partNumber,
                FilePosition = uploadedSize,
                FilePath = localFile,
                PartSize = partSize,
                Timeout = new TimeSpan( 10, 0, 0 ),
                ReadWriteTimeout = Timeout
            };

            // Local to this call, so each retried attempt starts counting its increments from
            // zero.
            long transfered = 0;
#pragma warning disable 618
            uploadRequest.StreamTransferProgress += (sender, args) =>
#pragma warning restore 618
            {

                // The event gives a running total; only the growth since the previous event is
                // passed on. Totals 100 then 250 report 100, then 150.
                long uploadSize = args.TransferredBytes - transfered;
                transfered = args.TransferredBytes;
                progress.ReduceFile( uploadSize );
            };

            return Client.UploadPart(uploadRequest);
        }

        /// <summary>
        /// Logs every key as one block, then deletes the keys in batches. With 2500 keys, requests
        /// cover keys 0–999, 1000–1999 and 2000–2499. An empty list logs an empty block and sends
        /// no request.
        /// </summary>
        private void DeleteFiles( List<string> remoteFiles )
        {
            if( Client == null )
            {
                InitConnection();
            }

            // Starting with a line break puts the first key on its own line under the message.
            StringBuilder sb = new StringBuilder().AppendLine();
            remoteFiles.ForEach(f => sb.AppendLine(f));
            Logger.Info(string.Format(Resources.DeleteFiles, sb));

            // A batch request takes 1 to 1000 keys.
            for( int first = 0; first < remoteFiles.Count; first += 1000 )
            {
                DeleteObjectsRequest request = new DeleteObjectsRequest
                {
                    BucketName = Config.Bucket,
                    Objects = remoteFiles.Skip(first).Take(1000).Select(file => new KeyVersion { Key = file }).ToList()
                };

                Client.DeleteObjects(request);
            }
        }

        /// <summary>
        /// Deletes one key with a single request and no retry; errors reach the caller unchanged.
        /// </summary>
        private void DeleteFile( string fileName )
        {
            if( Client == null )
            {
                InitConnection();
            }

            Logger.Info( string.Format( Resources.Delete_file, fileName ) );

            DeleteObjectRequest request = new DeleteObjectRequest
            {
                BucketName = Config.Bucket,
                Key = fileName
            };

            Client.DeleteObject( request );
        }

        /// <summary>
        /// Sends the file as a single PutObject under the retry loop, with the configured storage
        /// class, and turns an S3 access-denied code into AccessDeniedCloudException.
        /// </summary>
        private void UploadWholeFile( string localFile, string remoteFile, ICloudProgressCalculator progress )
        {

            // Running total of the bytes reported so far, used to turn the event's cumulative
            // counts into increments.
            long transfered = 0;
            CloudSessionHelper.DoInAttempt
            (
                () =>
                {
                    try
                    {

                        PutObjectRequest request = new PutObjectRequest
                        {
                            BucketName = Config.Bucket,
                            FilePath = localFile,
                            Key = remoteFile,
                            Timeout = new TimeSpan(10, 0, 0),
                            ReadWriteTimeout = Timeout,
                            StorageClass = ToS3StorageClass(Config.StorageClass)
                        };
#pragma warning disable 618
                        request.StreamTransferProgress += (sender, args) =>
#pragma warning restore 618
                        {
                            long uploadSize = args.TransferredBytes - transfered;
                            transfered = args.TransferredBytes;
                            progress.ReduceFile( uploadSize );
                        };

                        Client.PutObject( request );
                    }
                    catch( AmazonS3Exception s )
                    {
                        if( s.ErrorCode == ErrorCodeAccessDenied )
                        {
                            throw new AccessDeniedCloudException(s);
                        }
                        else
                        {
                            throw;
                        }
                    }
                }, Logger,
                () => BreakVar,
                Attempts,
                OnConnectionAttempt
            );
        }

        /// <summary>
        /// Compares the local length with the object's ContentLength. A null metadata response
        /// makes GetFileSize return -1, which fails the comparison for any existing local file.
        /// </summary>
        private bool IsFileSizeEqual( string localPath, string remotePath )
        {
            long localSize = localPath.GetFileSize();
            long remoteSize = GetFileSize( remotePath );

            return localSize == remoteSize;
        }
        private long GetFileSize( string path )
        {
            Logger.Info( string.Format( Resources.GetFileSize, path ) );

            GetObjectMetadataResponse metaResponce = Client.GetObjectMetadata( new GetObjectMetadataRequest
            {
                BucketName = Config.Bucket,
                Key = path
            } );

            if( metaResponce != null )
            {
                return metaResponce.ContentLength;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// A null or empty path means the configured base path, returned as is; anything else goes
        /// through CompleteName.
        /// </summary>
        private string EnsurePath( string path )
        {
            return string.IsNullOrEmpty( path )
                ? Config.Path
                : CompleteName( path );
        }

        /// <summary>
        /// Turns tree nodes back into items. A node with children becomes a folder item without
        /// size or date; a node without children becomes a file item with its size and date. With
        /// recursive set, each folder is followed by its contents, depth first.
        /// </summary>
        private IEnumerable<CloudItemInfo> ParseKnots( IEnumerable<Knot> knots, bool recursive )
        {
            foreach( Knot knot in knots )
            {
                if( knot.Knots.Count > 0 )
                {
                    yield return new CloudItemInfo( knot.Name, knot.Path );
                    if( recursive )
                    {
                        foreach( CloudItemInfo subItem in ParseKnots( knot.Knots, true ) )
                        {
                            yield return subItem;
                        }
                    }
                }
                else
                {
                    yield return new CloudItemInfo( knot.Name, knot.Path, knot.FileSize, knot.LastWriteDateUtc );
                }
            }
        }

        /// <summary>
        /// Splits on '/' and drops empty segments, but keeps a leading slash on the first segment
        /// so absolute and relative paths stay different. "/a//b/" gives "/a" and "b"; "/" gives
        /// "/"; "a/b" gives "a" and "b".
        /// </summary>
        private List<string> Path2Parts( string path )
        {
            List<string> parts = path
                .Split( '/' )
                .Where( p => !string.IsNullOrEmpty( p ) )
                .ToList();
            if( path.StartsWith( "/" ) )
            {
                if( parts.Count > 0 )
                {
                    parts[0] = parts[0].Insert(0, "/");
                }
                else
                {
                    parts.Add( "/" );
                }
            }

            return parts;
        }

        /// <summary>
        /// Builds a tree from the flat list, one node per path segment and a leaf per file, then
        /// returns the items under the node reached by walking the requested path. Keys
        /// "docs/a.txt" and "docs/sub/b.txt" give a root node docs holding leaf a.txt and node sub,
        /// which holds leaf b.txt.
        /// </summary>
        private IEnumerable<CloudItemInfo> Structurize( IEnumerable<CloudItemInfo> flatList, bool recursive, string path )
        {
            List<Knot> treeKnots = new List<Knot>();
            foreach( CloudItemInfo file in flatList )
            {

                Knot curKnot = null;

                // An item with no path is placed at the root, its name as the only segment.
                List<string> partsList = string.IsNullOrEmpty( file.Path ) ? new List<string>() : Path2Parts( file.Path );
                partsList.Add( file.Name );
                foreach( string part in partsList )
                {
                    List<Knot> knotList = curKnot == null ? treeKnots : curKnot.Knots;

                    // Segments are matched by exact, case-sensitive string equality, so "Docs" and
                    // "docs" become separate nodes.
                    Knot foundKnot = knotList.FirstOrDefault( k => k.Name.Equals( part ) );
                    if( foundKnot == null )
                    {
                        foundKnot = new Knot
                        {
                            Name = part,
                            Path = curKnot?.FullName
                        };
                        knotList.Add( foundKnot );
                    }
                    curKnot = foundKnot;
                }

                // ReSharper disable once InvertIf
                if( curKnot != null )
                {
                    // Only the last node gets the file's size and date; folder nodes keep zero and
                    // the default DateTime.
                    curKnot.FileSize = file.FileSize;
                    curKnot.LastWriteDateUtc = file.LastWriteDateUtc;
                }
            }
            // With no requested path, the top-level nodes are returned.
            if( string.IsNullOrEmpty( path ) )
            {
                return ParseKnots( treeKnots, recursive );
            }

            Knot requestedKnot = null;
            // A segment with no matching node is skipped and the walk goes on from the last
            // matched node. For "a/x/b" in a tree where b is a child of a, the result is b's
            // children.
            foreach( string knotPart in Path2Parts( path ) )
            {
                List<Knot> knotList = requestedKnot == null ? treeKnots : requestedKnot.Knots;
                Knot foundKnot = knotList.FirstOrDefault( k => k.Name.Equals( knotPart ) );
                if( foundKnot != null )
                {
                    requestedKnot = foundKnot;
                }
            }

            // The result is null when no segment of the requested path matched any node; List
            // gives an empty list then.
            if( requestedKnot == null )
            {
                return null;
            }

            // Returns the children of the matched node, not the node; a matched file leaf has
            // none, so the result is empty.
            return ParseKnots( requestedKnot.Knots, recursive );
        }

        [DebuggerDisplay("{FullName,nq}")]
        private class Knot
        {
            public string Name;
            public string Path;
            public long FileSize;
            public DateTime LastWriteDateUtc;

            public readonly List<Knot> Knots = new List<Knot>();
            public string FullName => string.IsNullOrEmpty( Path ) ? Name : Path + "/" + Name;
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Ensures EncourageFileSize is at least MinPartSize by writing back into Config, so the
        /// change outlasts this call. A file is sent whole only if it fits both EncourageFileSize
        /// and MaxWholeFileSize; otherwise the part count is its size divided by EncourageFileSize,
        /// rounded up and capped at MaxPartCount. A size of 250 with EncourageFileSize 100 gives 3
        /// parts.
        /// </summary>
        public UploadStrategy CreateUploadStrategy( long fileSize )
        {
            if( Config.EncourageFileSize < Config.MinPartSize )
            {
                Config.EncourageFileSize = Config.MinPartSize;
            }

            if( fileSize <= Config.EncourageFileSize && fileSize <= Config.MaxWholeFileSize )
            {
                return new UploadStrategy
                {
                    Type = UploadType.Whole
                };
            }

            int partCount = ( int )( fileSize / Config.EncourageFileSize );

            if( fileSize % Config.EncourageFileSize > 0 )
            {
                partCount++;
            }

            // When the cap applies, UploadPartials makes each part larger instead, so the whole
            // file is still covered.
            if( partCount > Config.MaxPartCount )
            {
                partCount = Config.MaxPartCount;
            }

            return new UploadStrategy
            {
                Type = UploadType.MultiUpload,
                PartsCount = partCount
            };
        }

        /// <summary>
        /// Uploads one file into the remote folder under its local file name, refusing an existing
        /// key and files above the configured multipart limit. After the transfer it compares the
        /// remote size with the local size and throws if they differ.
        /// </summary>
        public void UploadSingleFile( string fileName, string remotePath, ICloudProgressCalculator progress )
        {
            string remoteFile = JoinPath(EnsurePath(remotePath), Path.GetFileName(fileName));

            long fileSize = fileName.GetFileSize();

            if( BreakVar )
            {
                throw new AbortCloudException();
            }

            if( IsFileExists( remoteFile ) )
            {
                throw new CloudException( string.Format( Resources.File_already_exists, remoteFile ) );
            }

            Logger.Info( string.Format( Resources.Upload_file_name_size, remoteFile, fileSize ) );

            // Rejected before any transfer starts.
            if( fileSize > Config.MaxMultiparFileSize )
            {
                throw new CloudException( string.Format( Resources.S3Cloud_UploadFile___0___file_size_exceeds_5TB, fileName ) );
            }

            UploadStrategy uploadStrategy = CreateUploadStrategy( fileSize );

            switch( uploadStrategy.Type )
            {
                case UploadType.Whole:

                    UploadWholeFile( fileName, remoteFile, progress );
                    break;

                case UploadType.MultiUpload:
                    {
                        UploadPartials( fileName, remoteFile, uploadStrategy.PartsCount, progress );
                        break;
                    }

                default:
                    {
                        throw new ArgumentOutOfRangeException();
                    }
            }

            // One more metadata request, made after either upload path, catching a transfer that
            // reported success but stored a different length.
            if( !IsFileSizeEqual( fileName, remoteFile ) )
            {
                throw new CloudException( string.Format( Resources.DoUpload_Remote_file___0___size__is_not_equal_to_local_, remoteFile ) );
            }
        }

        /// <summary>
        /// Reads exactly length bytes from offset with ranged GET requests, retrying with the short
        /// attempt list. Throws if fewer bytes arrived once the attempts are over.
        /// </summary>
        public override byte[] ReadBytesFromFile( string remoteFileName, long offset, int length )
        {
            byte[] bytes = new byte[length];
            // Declared outside the retried lambda, so a retry asks only for the bytes still
            // missing and keeps those already in the buffer.
            int totalReadedbytes = 0; // Total count of bytes already read from the stream

            CloudSessionHelper.DoInAttempt
            (
                () =>
                {
                    try {
                        if (Client == null)
                        {
                            InitConnection();
                        }

                        GetObjectRequest request = new GetObjectRequest
                        {
                            BucketName = Config.Bucket,
                            Key = remoteFileName,
                            ByteRange = new ByteRange(offset + totalReadedbytes, offset + length - 1)
                        };

                        using( GetObjectResponse response = Client.GetObject(request) )
                        {
                            while( totalReadedbytes < length )
                            {
                                if( BreakVar )
                                {
                                    throw new AbortCloudException();
                                }
                                // This check only logs; the read below still runs.
                                if( !response.ResponseStream.CanRead )
                                {
                                    Logger.Error( Resources.S3Cloud_InternalDownload_Cannot_read_from_stream );
                                }

                                int readed = response.ResponseStream.Read(bytes, totalReadedbytes, length - totalReadedbytes);
                                // The object may end before the range does; the short read is reported
                                // below.
                                if( readed == 0 )
                                {
                                    break;
                                }

                                totalReadedbytes += readed;
                            }
                        }
                    }
                    catch( AmazonS3Exception s )
                    {
                        if( s.ErrorCode == ErrorCodeAccessDenied )
                        {
                            throw new AccessDeniedCloudException(s);
                        }
                        else
                        {
                            throw;
                        }
                    }
                },
                Logger,
                () => BreakVar,
                CloudConsts.AttemptsShortList,
                OnConnectionAttempt
            );

            // If the range asked for 50 bytes and the object ended after 30, the message carries
            // 30 and 50.
            if( totalReadedbytes != length )
            {
                throw new CloudException( string.Format( Resources.Read__0__bytes_instead__1_, totalReadedbytes, length ) );
            }

            return bytes;
        }

        /// <summary>
        /// No setup is needed before an operation on this context.
        /// </summary>
        public void BeforeExecution( CloudOperations operation )
        {
        }

        /// <summary>
        /// No cleanup is needed after an operation on this context.
        /// </summary>
        public void AfterExecution( CloudOperations operation )
        {
        }

        /// <summary>
        /// Downloads the object into localPath under the item's name, one piece of
        /// EncourageFileSize bytes at a time, each piece a ranged GET under its own retry. An
        /// existing local file is refused before any request. The final local size must equal the
        /// listed FileSize.
        /// </summary>
        public void DownloadSingleFile( CloudItemInfo fileInfo, string localPath, ICloudProgressCalculator progress )
        {
            string remoteFileName = JoinPath( fileInfo.Path, fileInfo.Name );
            string localFile = Path.Combine( localPath, fileInfo.Name );

            long downloadedbytes = 0;
            long pieceSize = Config.EncourageFileSize;

            FileStream filestream = null;

            if( File.Exists( localFile ) )
            {
                throw new FileAlreadyExistsCloudException( localFile );
            }

            Logger.Info( string.Format( Resources.DownloadFile_Start_downloading_file, remoteFileName ) );

            try
            {

                if( Client == null )
                {
                    InitConnection();
                }

                filestream = File.OpenWrite( localFile );

                while( downloadedbytes < fileInfo.FileSize )
                {
                    // Only the last piece is trimmed to the bytes left.
                    if( downloadedbytes + pieceSize > fileInfo.FileSize )
                    {
                        pieceSize = ( int )( fileInfo.FileSize - downloadedbytes );
                    }
                    if( BreakVar )
                    {
                        throw new AbortCloudException();
                    }

                    // A fixed copy for the lambda, which runs after pieceSize may have been
                    // changed.
                    long size = pieceSize;
                    CloudSessionHelper.DoInAttempt
                    (
                        () =>
                        {
                            try {
                                GetObjectRequest request = new GetObjectRequest
                                {
                                    BucketName = Config.Bucket,
                                    Key = remoteFileName,
                                    ByteRange = new ByteRange(downloadedbytes, downloadedbytes + size)
                                };

                                using (GetObjectResponse response = Client.GetObject(request))
                                {
                                    int partbytes = 0; // Total count of bytes already read from the stream
                                    while (partbytes < size)
                                    {
                                        byte[] bytes = new byte[size];
                                        if (!response.ResponseStream.CanRead)
                                        {
                                            Logger.Error(Resources.S3Cloud_InternalDownload_Cannot_read_from_stream);
                                        }
                                        int readed = response.ResponseStream.Read(bytes, 0, bytes.Length);
                                        // A stream that ends early fails the attempt, and the
                                        // piece is fetched again.
                                        if (readed == 0)
                                        {
                                            throw new CloudException(string.Format(Resources.Read__0__bytes_instead__1_, partbytes, size));
                                        }

                                        // Writes at the absolute file position, so a retried piece
                                        // overwrites what a failed attempt wrote instead of
                                        // appending after it.
                                        filestream.Position = downloadedbytes + partbytes;
                                        filestream.Write(bytes, 0, readed);
                                        partbytes += readed;
                                        progress.ReduceFile(readed);
                                    }
                                    // Advanced only once the whole piece is read, so a failed
                                    // attempt restarts the same piece.
                                    downloadedbytes += partbytes;
                                }
                            }
                            catch( AmazonS3Exception s )
                            {
                                if( s.ErrorCode == ErrorCodeAccessDenied )
                                {
                                    throw new AccessDeniedCloudException(s);
                                }
                                else
                                {
                                    throw;
                                }
                            }
                        },
                            Logger,
                        () => BreakVar,
                        CloudConsts.Attempts,
                        OnConnectionAttempt
                    );
                }
            }
            finally
            {
                // Runs on every exit, including aborts, and closes the file before the size check
                // below reads it.
                filestream?.Close();
            }

            // Compared with the size from the listing, not with a fresh metadata request.
            if( localFile.GetFileSize() != fileInfo.FileSize )
            {
                throw new CloudException(string.Format(Resources.DoUpload_Remote_file___0___size__is_not_equal_to_local_,
                                                      remoteFileName));
            }

            Logger.Info( Resources.DownloadFile_Downloading_finished_successfully );
        }

        /// <summary>
        /// Maps each name through CompleteName; one key uses a single delete, more use the batch
        /// path. Any error is logged and rethrown unchanged.
        /// </summary>
        public void Delete( IEnumerable<string> files )
        {
            // A null sequence is a no-op. An empty one takes the batch branch, which sends nothing.
            if( files == null )
            {
                return;
            }

            List<string> remoteFiles = files.Select(CompleteName).ToList();
            try
            {

                if( remoteFiles.Count == 1 )
                {
                    DeleteFile( remoteFiles[0] );
                }
                else
                {
                    DeleteFiles( remoteFiles );
                }
            }
            catch( Exception e )
            {
                Logger.Error( e.Message );
                throw;
            }
        }

        public event Action<CloudTestEventArgs> TestUpload;
        /// <summary>
        /// Raised by Test with the test object's key and the local folder. A handler that throws
        /// AccessDeniedCloudException marks read as denied.
        /// </summary>
        public event Action<CloudTestEventArgs> TestDownload;

        /// <summary>
        /// Writes a small test object, raises TestDownload to read it back, then deletes it,
        /// recording the write, read and delete rights in the result. On an access-denied failure
        /// Error is set and Success is still set to true; any other exception returns before
        /// Success is set.
        /// </summary>
        public CloudTestResult Test()
        {
            // Overwrites Attempts on this instance, so later uploads also use the short list.
            Attempts = CloudConsts.AttemptsShortList;

            CloudTestResult result = new CloudTestResult();
            try
            {
                InitConnection();
                string localFileName = CloudFunx.GetTestFileName();
                string shortName = Path.GetFileName(localFileName);
                string remoteName = JoinPath(Config.Path, shortName);

                // The body is a fixed string, not the local file's contents.
                PutObjectRequest request = new PutObjectRequest
                {
                    BucketName = Config.Bucket,
                    Key = remoteName,
                    ContentBody = CloudConsts.PermissiontestContent,
                    Timeout = Timeout,
                    ReadWriteTimeout = Timeout,
                    StorageClass = ToS3StorageClass(Config.StorageClass)
                };

                try
                {
                    // Only writes a trace message; the upload still goes ahead.
                    Trace.WriteLineIf(Config.Protocol == S3Protocol.Http, "S3Cloud: we can't upload with http protocol.");
                    Client.PutObject(request);
                    result.ChangeRightStatus(FileSystemRights.Write, AccessControlType.Allow);
                }
                catch( AmazonS3Exception s )
                {
                    if( s.ErrorCode != ErrorCodeAccessDenied )
                    {
                        throw;
                    }
                    result.ChangeRightStatus( FileSystemRights.Write, AccessControlType.Deny );
                    throw new AccessDeniedCloudException(s);
                }

                try
                {
                    try
                    {
                        CloudFunx.Split(localFileName, out string localPath, out _);
                        // Frees the name so a download into localPath does not find the file
                        // already present, since DownloadSingleFile refuses an existing local
                        // file.
                        File.Delete(localFileName);

                        TestDownload?.Invoke(new CloudTestEventArgs(remoteName, localPath));
                        result.ChangeRightStatus(FileSystemRights.Read, AccessControlType.Allow);
                    }
                    catch (AccessDeniedCloudException)
                    {
                        result.ChangeRightStatus(FileSystemRights.Read, AccessControlType.Deny);
                        throw;
                    }
                }
                finally
                {
                    try
                    {
                        DeleteFile(remoteName);
                        result.ChangeRightStatus(FileSystemRights.Delete, AccessControlType.Allow);
                    }
                    catch (AmazonS3Exception s)
                    {
                        if( s.ErrorCode != ErrorCodeAccessDenied )
                        {
                            throw;
                        }
                        result.ChangeRightStatus( FileSystemRights.Delete, AccessControlType.Deny );
                        throw new AccessDeniedCloudException(s);
                    }
                }

            }
            catch( AccessDeniedCloudException e )
            {
                result.Error = "Error: " + e.Message;
            }
            catch (Exception e)
            {
                result.Error = "Error: " + e.Message;
                return result;
            }

            result.Success = true;
            return result;
        }

        /// <summary>
        /// Lists the bucket, narrowed by the completed remotePath as a key prefix when one is
        /// given, and turns the keys into items under the requested folder. With recursive set,
        /// items below nested folders are included too.
        /// </summary>
        public List<CloudItemInfo> List(string remotePath = null, bool recursive = false)
        {
            List<CloudItemInfo> flatList = new List<CloudItemInfo>();

            CloudSessionHelper.DoInAttempt
            (
                () =>
                {
                    // Cleared at the start of each attempt so a retry does not add items twice.
                    flatList.Clear();
                    // get files
                    try
                    {
                        ListObjectsRequest request = new ListObjectsRequest
                        {
                            BucketName = Config.Bucket
                        };
                        if (remotePath != null)
                        {
                            request.Prefix = CompleteName(remotePath);
                        }

                        if (Client == null)
                        {
                            InitConnection();
                        }
                        if (Client == null)
                        {
                            throw new CloudException("Cannot connect to server", null);
                        }
                        ListObjectsResponse response = Client.ListObjects(request);
                        if (response == null)
                        {
                            throw new CloudException("Cannot get response from the cloud", null);
                        }
                        List<S3Object> objects;
                        objects = response.S3Objects;
                        if (objects == null)
                        {
                            throw new CloudException("Cannot get objects from the cloud", null);
                        }
                        foreach (S3Object obj in objects)
                        {
                            CloudFunx.Split(obj.Key, out string path, out string name);
                            DateTime lastWriteTimeUtc;
                            try
                            {
                                lastWriteTimeUtc = obj.LastModified.ToUniversalTime();
                            }
                            catch (Exception)
                            {
                                Logger.Warning(string.Format(Resources.CouldNotGetFileInfo, name));
                                // An object whose date cannot be converted is skipped with a
                                // warning instead of failing the listing.
                                continue;
                            }

                            flatList.Add(new CloudItemInfo(name, path, obj.Size, lastWriteTimeUtc));
                        }
                    }
                    catch( AmazonS3Exception s )
                    {
                        if( s.ErrorCode == ErrorCodeAccessDenied )
                        {
                            throw new AccessDeniedCloudException( s );
                        }
                        else
                        {
                            throw;
                        }
                    }
                },
                Logger,
                () => BreakVar,
                CloudConsts.AttemptsShortList,
                OnConnectionAttempt
            );

            // With no remotePath the request has no prefix and the tree is read from the
            // configured base path.
            string requestedPath = remotePath == null ? Config.Path : CompleteName(remotePath);

            // A requested path that matched nothing gives an empty list instead of null.
            return ( Structurize( flatList, recursive, requestedPath ) ?? Enumerable.Empty<CloudItemInfo>() ).ToList();
        }

        #endregion
    }
}
