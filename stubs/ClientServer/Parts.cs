// Store types, form parsing and scoring of the replacement web server.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using ElpSimWan.Model;
using Newtonsoft.Json;

namespace ClientServer
{
    // A registered user with the session, the owned packages (their service pools) and the
    // papers and topics started but not yet saved.
    internal class Account
    {
        public User User { get; set; }
        public string ClientKey { get; set; }
        public string ClientUnique { get; set; }
        public string ValidateCode { get; set; }
        public DateTime? OnlineSince { get; set; }
        public List<ResourcePackage> Packages { get; set; } = new List<ResourcePackage>();
        public List<string> InProgress { get; set; } = new List<string>();
    }

    // A package of content/packages.json; ServicePoolList is what a package given to a user starts with.
    internal class Package : ResourcePackage
    {
        public string ResourceType { get; set; }
    }

    internal class Plan
    {
        public int TaskID { get; set; }
        public string ResPackageId { get; set; }
        public List<StudyPlanTask> Tasks { get; set; }
    }

    internal class TopicRecord : TopicExamRecord
    {
        public int? StudyTaskID { get; set; }
    }

    // One teacher of a class (content/classes.json); a class without Students takes every registered user.
    internal class ClassTeacher : Teacher
    {
        public List<string> Students { get; set; }
    }

    // A class's schedule of an exam (a resource package) in content/schedules.json.
    internal class Schedule : SchedulePaper
    {
        public string ClassId { get; set; }
        public string ExamId { get; set; }
        public int ServiceType { get; set; }
    }

    // A teacher's memo on an exam session or lesson rule (content/guidance.json); ServiceType by name.
    internal class Guidance : TeacherGuidance
    {
        public string ServiceType { get; set; }
        public string Id { get; set; }
        public string SessionCode { get; set; }
        public string ClassId { get; set; }
        public string TeacherID { get; set; }
        public DateTime Time { get; set; }
    }

    // A recommended course (content/videos.json); Media is relative to the server.
    internal class Course
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Media { get; set; }
        public List<string> PaperIds { get; set; }
    }

    // A result submitted to the class (InstExamResult).
    internal class ClassResult
    {
        public string UserName { get; set; }
        public string UserCode { get; set; }
        public string PaperId { get; set; }
        public string PaperName { get; set; }
        public int ExamType { get; set; }
        public string ExamId { get; set; }
        public string SessionCode { get; set; }
        public string ExamTime { get; set; }
        public double Score { get; set; }
    }

    // One answered item of a submitted result (InstStuSpeakDetail) with its score (InstEvalDetail).
    internal class SpeakItem
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        public string RecordType { get; set; }
        public SpeakRecordDetail Detail { get; set; }
        public double? Score { get; set; }
    }

    // The lock state of a user's result of an exam session and how often it was locked.
    internal class ResultLock
    {
        public string UserName { get; set; }
        public string ExamId { get; set; }
        public string SessionCode { get; set; }
        public bool Locked { get; set; }
        public int LockCount { get; set; }
    }

    // A message for a teacher: a student's own (CallTeacher) or a changed result (RefreshTeacherMes).
    internal class TeacherMessage
    {
        public string UserName { get; set; }
        public string TeacherID { get; set; }
        public string ClassId { get; set; }
        public string Message { get; set; }
        public string ExamId { get; set; }
        public int? ExamType { get; set; }
        public string SessionCode { get; set; }
        public string Report { get; set; }
        public DateTime Time { get; set; }
    }

    // Form fields (url-encoded or multipart; names case-insensitive, the first of repeated names kept) and file parts.
    internal class Form
    {
        public class Part
        {
            public string Name;
            public byte[] Data;
        }

        public readonly Dictionary<string, string> Fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, Part> Files = new Dictionary<string, Part>(StringComparer.OrdinalIgnoreCase);

        public string this[string key] => Fields.TryGetValue(key, out var value) ? value : "";

        public byte[] File(string key)
        {
            return Files.TryGetValue(key, out var part) ? part.Data : null;
        }

        public static Form Read(HttpListenerRequest rq)
        {
            var body = new MemoryStream();
            rq.InputStream.CopyTo(body);
            string type = rq.ContentType ?? "";
            int b = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (b < 0) return Parse(Encoding.UTF8.GetString(body.ToArray()));
            var form = new Form();
            form.ReadParts(body.ToArray(), Encoding.ASCII.GetBytes("--" + type.Substring(b + 9).Split(';')[0].Trim(' ', '"')));
            return form;
        }

        public static Form Parse(string urlEncoded)
        {
            var form = new Form();
            foreach (var pair in urlEncoded.Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0) form.Add(WebUtility.UrlDecode(pair.Substring(0, eq)), WebUtility.UrlDecode(pair.Substring(eq + 1)));
            }
            return form;
        }

        private void Add(string key, string value)
        {
            if (!Fields.ContainsKey(key)) Fields[key] = value;
        }

        private void ReadParts(byte[] body, byte[] delimiter)
        {
            int at = Find(body, delimiter, 0);
            while (at >= 0)
            {
                int start = at + delimiter.Length;
                int next = Find(body, delimiter, start);
                if (next < 0) break;
                int headEnd = Find(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                if (headEnd > 0 && headEnd < next)
                {
                    string head = Encoding.UTF8.GetString(body, start, headEnd - start);
                    int end = body[next - 2] == '\r' && body[next - 1] == '\n' ? next - 2 : next;
                    var data = new byte[Math.Max(0, end - headEnd - 4)];
                    Array.Copy(body, headEnd + 4, data, 0, data.Length);
                    string name = Regex.Match(head, "(?<!file)name=\"([^\"]*)\"").Groups[1].Value;
                    var file = Regex.Match(head, "filename=\"([^\"]*)\"");
                    if (file.Success)
                        Files[name] = new Part { Name = file.Groups[1].Value, Data = data };
                    else
                        Add(name, Encoding.UTF8.GetString(data));
                }
                at = next;
            }
        }

        private static int Find(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            return -1;
        }
    }

    // Scores a record from the .dat files (Score=0..100 per recording) in its Alldat.datz: Part A
    // ReadPassage.dat, Part B RolePlay0..7.dat, Part C Retelling.dat; 65 points in all, the top of
    // the client's score chart. A non-zero UserScore that the client sends is a mark typed into
    // WinMarkScore and is kept in place of the .dat score.
    internal static class Scoring
    {
        private const double PartA = 15, RolePlayItem = 2.5, PartC = 30;

        public static ClientRecordDetail Score(string detailJson, byte[] datz)
        {
            var d = JsonConvert.DeserializeObject<ClientRecordDetail>(detailJson ?? "") ?? new ClientRecordDetail();
            var dats = ReadDats(datz);
            double total = 0, general = 0;
            var read = d.SpeakReadRecord;
            if (read?.TopicId != null)
            {
                double p = Percent(dats, "ReadPassage", read.Detail?.UserScore ?? 0, PartA);
                read.Detail = read.Detail ?? new SpeakRecordDetail();
                read.Detail.UserScore = read.TotalScore = Math.Round(p * PartA / 100, 1);
                read.GeneralScore = PartA;
                read.ProAndIntLevel = read.SpeedLevel = read.ContentLevel = Level(p);
                read.ProAndIntComment = read.SpeedAndContentComment = Comment(p);
                total += read.TotalScore;
                general += PartA;
            }
            var role = d.SpeakResponseRecord;
            if (role?.TopicId != null)
            {
                var p = role.Detail.Select((x, i) => Percent(dats, Stem(x.UserRecordPath) ?? "RolePlay" + i, x.UserScore, RolePlayItem)).ToList();
                for (int i = 0; i < p.Count; i++)
                    role.Detail[i].UserScore = Math.Round(p[i] * RolePlayItem / 100, 1);
                role.TotalScore = Math.Round(role.Detail.Sum(x => x.UserScore), 1);
                role.GeneralScore = RolePlayItem * role.Detail.Count;
                // Items 1-3 ask questions, the others answer them.
                double ask = p.Take(3).DefaultIfEmpty(0).Average(), answer = p.Skip(3).DefaultIfEmpty(0).Average();
                role.AskLevel = Level(ask);
                role.AnswerLevel = Level(answer);
                role.AskComment = Comment(ask);
                role.AnswerComment = Comment(answer);
                total += role.TotalScore;
                general += role.GeneralScore;
            }
            var retell = d.SpeakTopicRecord;
            if (retell?.TopicId != null)
            {
                double p = Percent(dats, "Retelling", retell.Detail?.UserScore ?? 0, PartC);
                retell.Detail = retell.Detail ?? new SpeakRecordDetail();
                retell.Detail.UserScore = retell.TotalScore = Math.Round(p * PartC / 100, 1);
                retell.GeneralScore = PartC;
                retell.ContAndLanLevel = retell.FluencyLevel = retell.SpeechLevel = Level(p);
                retell.ContAndLanComment = retell.FluencyComment = retell.SpeechComment = Comment(p);
                total += retell.TotalScore;
                general += PartC;
            }
            d.TotalScore = Math.Round(total, 1);
            d.GeneralScore = general;
            d.GeneralComment = Comment(general > 0 ? total * 100 / general : 0);
            return d;
        }

        // The share of earlier scores of the same paper or topic below this one, in percent.
        public static double Defeat(double score, IEnumerable<decimal> earlier)
        {
            var scores = earlier.ToList();
            return scores.Count == 0 ? 0 : Math.Round(100.0 * scores.Count(s => (double)s < score) / scores.Count);
        }

        public static Dictionary<string, string> ParseDat(string text)
        {
            return text.Split('\n').Select(l => l.Trim()).Where(l => l.Contains("="))
                .GroupBy(l => l.Substring(0, l.IndexOf('='))).ToDictionary(g => g.Key, g => g.First().Substring(g.Key.Length + 1));
        }

        private static Dictionary<string, Dictionary<string, string>> ReadDats(byte[] datz)
        {
            var dats = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            if (datz == null) return dats;
            using (var zip = new ZipArchive(new MemoryStream(datz)))
                foreach (var entry in zip.Entries.Where(e => e.FullName.EndsWith(".dat", StringComparison.OrdinalIgnoreCase)))
                    using (var reader = new StreamReader(entry.Open(), Encoding.UTF8))
                        dats[Stem(entry.FullName)] = ParseDat(reader.ReadToEnd());
            return dats;
        }

        // A mark typed in by hand as a share of the item's full points, else the item's .dat score.
        private static double Percent(Dictionary<string, Dictionary<string, string>> dats, string name, double mark, double full)
        {
            return mark > 0 ? mark * 100 / full : Percent(dats, name);
        }

        private static double Percent(Dictionary<string, Dictionary<string, string>> dats, string name)
        {
            return dats.TryGetValue(name, out var dat) && dat.TryGetValue("Score", out var s)
                && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var p) ? Math.Max(0, Math.Min(100, p)) : 0;
        }

        // File name without folder (either separator) and extension.
        private static string Stem(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string name = path.Split('/', '\\').Last();
            int dot = name.LastIndexOf('.');
            return dot > 0 ? name.Substring(0, dot) : name;
        }

        private static string Level(double percent)
        {
            return percent >= 85 ? "A" : percent >= 70 ? "B" : percent >= 55 ? "C" : "D";
        }

        private static string Comment(double percent)
        {
            return percent >= 85 ? "表现优秀，请继续保持。"
                : percent >= 70 ? "表现良好，注意细节会更好。"
                : percent >= 55 ? "基本达到要求，还需多加练习。"
                : "还需努力，建议多听多说多模仿。";
        }

        // 5x7 digit glyphs, one hex byte per row, bit 4 the leftmost column.
        private static readonly string[] Glyphs =
        {
            "0E11131519110E", "040C040404040E", "0E11010204081F", "1F02040201110E", "02060A121F0202",
            "1F101E0101110E", "0608101E11110E", "1F010204080808", "0E11110E11110E", "0E11110F01020C"
        };

        // The captcha picture: the code's digits as a 24-bit BMP.
        public static byte[] CodeImage(string code)
        {
            const int scale = 4;
            int w = (code.Length * 6 + 1) * scale, h = 9 * scale, stride = (w * 3 + 3) & ~3;
            var bmp = new byte[54 + stride * h];
            bmp[0] = (byte)'B';
            bmp[1] = (byte)'M';
            foreach (var field in new[] { new[] { 2, bmp.Length }, new[] { 10, 54 }, new[] { 14, 40 }, new[] { 18, w }, new[] { 22, h }, new[] { 26, 1 | 24 << 16 } })
                BitConverter.GetBytes(field[1]).CopyTo(bmp, field[0]);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int col = x / scale - 1, row = y / scale - 1, digit = col < 0 ? -1 : col / 6, bit = col % 6;
                    bool ink = digit >= 0 && digit < code.Length && bit < 5 && row >= 0 && row < 7
                        && (Convert.ToInt32(Glyphs[code[digit] - '0'].Substring(row * 2, 2), 16) >> (4 - bit) & 1) == 1;
                    int at = 54 + (h - 1 - y) * stride + x * 3;
                    bmp[at] = bmp[at + 1] = bmp[at + 2] = (byte)(ink ? 40 : 235);
                }
            return bmp;
        }
    }
}
