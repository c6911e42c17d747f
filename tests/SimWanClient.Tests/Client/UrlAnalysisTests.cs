/*
 * Checks the GetURlValue extension that reads query values from the start-up URL. Key matching
 * ignores case, values are percent-decoded, a missing key gives null, and a string with no query
 * part gives an empty string.
 */
using SimWanClient.mileFen.Dalrelio.Common;
using Xunit;

namespace SimWanClient.Tests
{
    // The start-up URL a web page launches the client with (ClientCorrespond.AnalysisAction).
    public class UrlAnalysisTests
    {
        /// <summary>
        /// PaperName and UserName are percent-encoded. The test expects the decoded text, and a
        /// plus sign from %2B.
        /// </summary>
        private const string StartUrl = "simwan://start/?Action=ExperienceExam&paperid=6f1c&PaperName=%E6%A8%A1%E6%8B%9F%E8%AF%95%E5%8D%B7&UserName=a%2Bb";

        [Fact]
        public void ReadsDecodedValuesWhateverTheKeyCase()
        {
            Assert.Equal("ExperienceExam", StartUrl.GetURlValue("Action"));
            // The URL has paperid and the key asked for is PaperId; the match ignores case.
            Assert.Equal("6f1c", StartUrl.GetURlValue("PaperId"));
            Assert.Equal("模拟试卷", StartUrl.GetURlValue("PaperName"));
            // %2B decodes to a plus sign and not a space.
            Assert.Equal("a+b", StartUrl.GetURlValue("username"));
            // A trailing ampersand leaves the last value unchanged.
            Assert.Equal("a+b", (StartUrl + "&").GetURlValue("UserName"));
        }

        [Fact]
        public void MissingKeyIsNullAndRelativeUrlIsEmpty()
        {
            Assert.Null(StartUrl.GetURlValue("ResPackageId"));
            // A missing key gives null, but a string without a query part gives an empty string.
            Assert.Equal("", "Action=StartStudy".GetURlValue("Action"));
        }
    }
}
