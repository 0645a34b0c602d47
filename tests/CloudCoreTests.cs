using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using TELLERA.Clouds.Engine.Core.Classes;
using TELLERA.Clouds.Engine.Core.Exceptions;
using TELLERA.Clouds.Engine.Core.Helpers;
using TELLERA.Clouds.Engine.Core.Interfaces;
using Xunit;

namespace TELLERA.Tests
{
    public class CloudFunxTests
    {
        [Fact]
        public void JoinPutsOneSeparatorBetweenThePartsAndRefusesIllegalCharacters()
        {
            Assert.Equal("a/b", CloudFunx.Join("a", "b", "/"));
            Assert.Equal("a/b", CloudFunx.Join("a/", "/b", "/"));
            Assert.Equal("a/b", CloudFunx.Join("a", "/b", "/"));
            Assert.Equal("b", CloudFunx.Join("", "b", "/"));
            Assert.Equal("a", CloudFunx.Join("a", null, "/"));
            var error = Assert.Throws<Exception>(() => CloudFunx.Join("a", "b?", "/"));
            Assert.StartsWith("Name \"b?\" could not contain", error.Message);
            Assert.Throws<Exception>(() => CloudFunx.Join("a#", "", "/"));
        }

        [Fact]
        public void SplitTakesTheLastSeparatorOfEitherKind()
        {
            CloudFunx.Split(@"a/b\c", out var path, out var name);
            Assert.Equal(("a/b", "c"), (path, name));
            CloudFunx.Split(@"a\b/c", out path, out name);
            Assert.Equal((@"a\b", "c"), (path, name));
            CloudFunx.Split("/c", out path, out name);
            Assert.Equal(("/", "c"), (path, name));
            CloudFunx.Split("c", out path, out name);
            Assert.Equal((null, "c"), (path, name));
        }

        [Fact]
        public void ExistingFilesAreMovedIntoTheFirstFreeFolderOfTheSameName()
        {
            var root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var folder = Path.Combine(root, "db");
            Directory.CreateDirectory(folder);
            Assert.Equal(folder + "1", CloudFunx.CreateDirectoryWithSameName(folder).FullName);

            var file = Path.Combine(root, "db.bak");
            File.WriteAllText(file, "backup");
            var moved = CloudFunx.MoveFilesToNewFolder(folder, new[] { file });

            Assert.Equal(folder + "2", moved);
            Assert.False(File.Exists(file));
            Assert.Equal("backup", File.ReadAllText(Path.Combine(moved, "db.bak")));
        }

        [Fact]
        public void HexStringIsReadTwoDigitsAtATime()
        {
            Assert.Equal(new byte[] { 0x0A, 0xFF }, CloudFunx.HexStringToByteArray("0aFF"));
            Assert.Empty(CloudFunx.HexStringToByteArray(null));
            Assert.ThrowsAny<Exception>(() => CloudFunx.HexStringToByteArray("0aF"));
        }

        [Fact]
        public void CollectionToJsonStringLeavesArraysUnquotedAndEscapesStrings()
        {
            var json = CloudRequestsHelper.CollectionToJsonString(new NameValueCollection { { "name", "a.bak" }, { "parents", "[\"root\"]" } });
            Assert.Equal("{\"name\":\"a.bak\",\"parents\":[\"root\"]}", json);
            json = CloudRequestsHelper.CollectionToJsonString(new NameValueCollection { { "name", "say \"hi\".bak" }, { "mimeType", null } });
            Assert.Equal("{\"name\":\"say \\\"hi\\\".bak\",\"mimeType\":null}", json);
        }
    }

    public class CloudSessionHelperTests
    {
        internal class Logger : ICloudLogger
        {
            public readonly List<string> Lines = new List<string>();
            public void Info(string message) => Lines.Add(message);
            public void Warning(string message) => Lines.Add(message);
            public void Warning(Exception exception) => Lines.Add(exception.Message);
            public void Error(string message) => Lines.Add(message);
        }

        private readonly Logger _logger = new Logger();
        private readonly List<Exception> _attempts = new List<Exception>();
        private int _calls;

        private T Do<T>(Func<T> action, int[] attempts, Func<bool> checkBreak = null) =>
            CloudSessionHelper.DoInAttempt(() => { _calls++; return action(); }, _logger, checkBreak ?? (() => false), attempts, _attempts.Add);

        [Fact]
        public void AFailedTryIsRetriedAfterItsDelay()
        {
            var result = Do(() => _calls < 2 ? throw new IOException("lost") : 7, new[] { 1, 1, CloudConsts.AttemptTerminator });

            Assert.Equal(7, result);
            Assert.Equal(2, _calls);
            Assert.Single(_attempts);
            Assert.Contains("Attempt #1 - failed. lost", _logger.Lines);
        }

        [Fact]
        public void TheTerminatorEndsTheRetries()
        {
            var error = Assert.Throws<NoMoreAttemptCloudException>(() => Do<int>(() => throw new IOException("lost"), new[] { 1, CloudConsts.AttemptTerminator }));

            Assert.Equal(2, _calls);
            Assert.IsType<IOException>(error.InnerException);
            Assert.Throws<CloudException>(() => Do<int>(() => throw new IOException("once"), CloudConsts.OneAttempt));
        }

        [Fact]
        public void RefusalsThatMustNotBeRetriedAreRethrown()
        {
            var final = new CloudException("final") { CanAttempt = false };
            Assert.Same(final, Assert.Throws<CloudException>(() => Do<int>(() => throw final, new[] { 1, 1, CloudConsts.AttemptTerminator })));
            Assert.Equal(1, _calls);

            Assert.Throws<AccessDeniedCloudException>(() => Do<int>(() => throw new AccessDeniedCloudException(), new[] { 1, 1, CloudConsts.AttemptTerminator }));
            Assert.Equal(2, _calls);
            Assert.Single(_attempts);
        }

        [Fact]
        public void ABreakAbortsBeforeTheNextTry()
        {
            Assert.Throws<AbortCloudException>(() => Do<int>(() => throw new IOException("lost"), new[] { 1, 1, CloudConsts.AttemptTerminator }, () => true));
            Assert.Equal(1, _calls);
            Assert.Contains("Next attempt - aborted", _logger.Lines);
        }

        [Fact]
        public void ANegativeDelayEndsAsUnknownCloudException()
        {
            var error = Assert.Throws<UnknownCloudException>(() => Do<int>(() => throw new IOException("lost"), new[] { -5, CloudConsts.AttemptTerminator }));
            Assert.IsType<ArgumentOutOfRangeException>(error.InnerException);
        }
    }

    public class CloudProgressCalculatorTests
    {
        private readonly List<int> _events = new List<int>();

        [Fact]
        public void PercentagesCoverAllRegisteredFiles()
        {
            var progress = new CloudProgressCalculator(_events.Add);
            progress.RegisterFile("a", 100);
            progress.RegisterFile("b", 300);

            progress.ReduceFile(50);
            progress.TransferredBytes(0);
            progress.ReduceFile(500);
            progress.NextFile();
            progress.ReduceFile(150);
            progress.NextFile();
            progress.Complete();

            Assert.Equal(new[] { 0, 12, 25, 62, 100 }, _events);
        }

        [Fact]
        public void AThrowingSubscriberDoesNotStopTheTransfer()
        {
            var progress = new CloudProgressCalculator(percent => throw new InvalidOperationException());
            progress.RegisterFile("a", 10);
            progress.ReduceFile(5);
            progress.Complete();
            Assert.Equal(50, progress.GetCurrentPercent());
        }
    }
}
