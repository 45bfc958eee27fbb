/*
 * Tests the built converter end to end: each test writes an input file to a fresh temporary
 * directory, runs cobtoc01.dll there through dotnet, and checks the PHP it wrote. InOrder matches
 * trimmed lines in sequence rather than the whole file, so indentation and lines between the
 * expected ones don't matter. The tests cover sections and paragraphs as functions, duplicate
 * labels, blank data lines, each statement form, perform shapes, arithmetic storage and NOT
 * conditions.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace cobtoc01.Tests
{
    public class ConverterTests
    {
        /// <summary>
        /// Declares items a, b, c and s with pictures 9(3), 9(3), 9(3)v99 and x(5), giving the
        /// integer, two-decimal and text cases that the arithmetic checks rely on.
        /// </summary>
        const string Items = "^_a 77|9(3)|0|0|+|0|0|3|0\n^_b 77|9(3)|0|0|+|0|0|3|0\n^_c 77|9(3)v99|0|0|+|0|0|5|2\n^_s 77|x(5)|0|0|+|0|0|5|0\n";

        // Runs the built converter on INPUT as a user does; returns what it printed and the PHP (null when none).
        static string Run(string input, out string php)
        {
            // A Guid-named directory keeps parallel runs apart and lets the relative names in.txt
            // and t.php resolve against the working directory.
            string dir = Path.Combine(Path.GetTempPath(), "cobtoc01_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "in.txt"), input);
            var psi = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardOutput = true };
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "cobtoc01.dll"));
            psi.ArgumentList.Add("in.txt");
            psi.ArgumentList.Add("t.php");
            using var p = Process.Start(psi);
            // Standard output is read to the end before waiting, so a full pipe cannot block the
            // child process.
            string said = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            string file = Path.Combine(dir, "t.php");
            // Latin1 maps each byte to one char, so any output bytes decode.
            php = File.Exists(file) ? File.ReadAllText(file, Encoding.Latin1) : null;
            Directory.Delete(dir, true);
            return said;
        }

        // Each expected line stands, trimmed, in the PHP in this order.
        static void InOrder(string php, params string[] expected)
        {
            var lines = php.Split('\n').Select(l => l.Trim()).ToList();
            int at = 0;
            foreach (string e in expected)
            {
                // Searching from just after the previous match enforces the order, and repeated
                // expected lines such as two "_s();" calls need two distinct lines.
                int found = lines.IndexOf(e, at);
                Assert.True(found >= 0, "missing in order: " + e + "\n" + php);
                at = found + 1;
            }
        }

        [Fact]
        public void SectionsBecomeFunctionsWithParagraphLabelsAndTail()
        {
            // "go to _s_p" from _t targets a paragraph in another function and inspect is not
            // handled, so both must appear as # lines.
            Run("^+t1\n" + Items + "procedure division\n#note\n_s section\nmove 1 to a\ngo to _s_exit\n_s_p\nmove 2 to a\n_s_exit\nexit\n"
                + "_t section\nperform _s thru _s_exit\ngo to _s\ngo to _s_p\ninspect a tallying\n", out string php);
            InOrder(php, "#note", "function _s()", "{ global $a;", "$a=1;", "goto _s_exit;", "_s_p:", "$a=2;", "_s_exit:", "#exit",
                "}", "function _t()", "{", "_s();", "_s();", "return;", "#go to _s_p", "#inspect a tallying", "}", "_s();", "_t();", "?>");
        }

        [Fact]
        public void ParagraphsBecomeFunctionsWithoutSections()
        {
            Run("^+t2\n" + Items + "procedure division\nmove 1 to a\n_p1\nadd 1 to a\n_p2\ndisplay a\n", out string php);
            InOrder(php, "$a=1;", "function _p1()", "{ global $a;", "$a=intval($a+1);", "}", "function _p2()", "{ global $a;",
                "echo $a,PHP_EOL;", "}", "_p1();", "_p2();", "?>");
        }

        [Fact]
        public void DuplicateParagraphNameStops()
        {
            // A repeated label must stop the run with a message naming open_read_parse and the
            // label, and leave no output file.
            string said = Run("^+t3\nprocedure division\n_p1\n_p1\n", out string php);
            Assert.Contains("open_read_parse", said);
            Assert.Contains("_p1", said);
            Assert.Null(php);
        }

        [Fact]
        public void EmptyDataLineIsPassedOver()
        {
            const string tail = "^_ws_a 77|9(3)|0|0|+|0|0|3|0\nprocedure division\nmove 1 to ws_a\n";
            Run("^+t2\n" + tail, out string plain);
            Run("^+t2\n\n" + tail, out string php);
            Assert.Contains("$ws_a=1;", php);
            // A blank line before the data lines must not change the output at all.
            Assert.Equal(plain, php);
        }

        [Fact]
        public void EachStatementFormConverts()
        {
            Run("^+t4\n" + Items + "^_t 05|9(2)|0|3|g|3|0|2|0\n^_m 05|9(2)|0|3:4|g|3:4|0|2|0\n^/ix t\nprocedure division\n_p\nmove \"x~y\" to s\nmove zero to a b\nmove spaces to s\n"
                + "move t ( 2 ) to a\ncompute c = function max ( m ( 2 , 3 ) , b )\ncompute c = a + b\nadd 1 to a\nsubtract 2 from b\nmultiply 3 by c\ndivide 4 into c\n"
                + "if a > 3 then\ndisplay \"a:\" a\nelse\ncontinue\nend-if\nperform _q\ngo to _q\nset ix to 1\nset ix up by 2\nset ix down by 1\n"
                + "stop run\ngoback\nexit program\n_q\ndisplay s { 2 : 3 }\n~<move 1\nto a>~\n~<move 2 to b>~\n~\nmove 3 to a\n~<move 4 to b\nmove 5 to a\n", out string php);
            InOrder(php, "$s=\"x y\";", "$a=0;", "$b=0;", "$s=\" \";", "$a=$t[1];", "$c=function max ( $m[1][2] , $b );", "$c=$a + $b;", "$a=intval($a+1);", "$b=intval($b-2);",
                "$c=$c*3;", "$c=$c/4;", "if($a > 3){", "echo \"a:\",$a,PHP_EOL;", "}else{", "}", "_q();", "_q();", "return;",
                "$ix=1;", "$ix=$ix+2;", "$ix=$ix-1;", "exit;", "exit;", "exit;", "function _q()", "echo substr($s,2-1,3),PHP_EOL;",
                "$a=1;", "$b=2;", "#", "$a=3;", "$b=4;", "$a=5;");
        }

        [Fact]
        public void PerformForms()
        {
            // "perform _r thru _q" names a reversed range and must stay a comment; the inline
            // times loop at depth 0 uses $_t0 again.
            Run("^+t5\n" + Items + "procedure division\n_p\nperform _q thru _r\nperform _q 3 times\nperform _r until a > 5\n"
                + "perform _q thru _r varying a from 1 by 2 until a > 9\nperform a times\ndisplay a\nend-perform\nperform _r thru _q\n_q\ncontinue\n_r\ncontinue\n", out string php);
            InOrder(php, "_q();_r();", "for($_t0=3;$_t0 > 0;$_t0--){", "_q();", "}", "while(!($a > 5)){", "_r();", "}",
                "for($a=1;!($a > 9);$a=$a+2){", "_q();_r();", "}", "for($_t0=$a;$_t0 > 0;$_t0--){", "echo $a,PHP_EOL;", "}",
                "#perform _r thru _q", "function _q()");
        }

        [Fact]
        public void ArithmeticGivingRoundedAndTruncation()
        {
            // c has scale 2, so rounded gives round(...,2); a has scale 0, so its results get
            // intval; s is text and stays plain.
            Run("^+t6\n" + Items + "procedure division\nadd a 1 to b giving c\nadd a b giving c rounded\nsubtract 1 a from b giving c\n"
                + "multiply a by b giving c\ndivide a into b giving c rounded\ndivide a by b giving a\ncompute c rounded = a / 7\n"
                + "compute a b = c * 2\ncompute s = a\n", out string php);
            InOrder(php, "$c=$a+1+$b;", "$c=round($a+$b,2);", "$c=$b-1-$a;", "$c=$a*$b;", "$c=round($b/$a,2);", "$a=intval($a/$b);",
                "$c=round($a / 7,2);", "$a=intval($c * 2);", "$b=intval($c * 2);", "$s=$a;");
        }

        [Fact]
        public void NotConditionsAndConditionNamesInGlobalLine()
        {
            Run("^+t7\n" + Items + "^_f 77|9(1)|0|0|+|0|0|1|0\nprocedure division\n_p\nif a not = b or a not > 1 and not ( b not < 2 )\n"
                + "if not f > 1\ndisplay \"y\"\nend-if\nend-if\n", out string php);
            InOrder(php, "if($a != $b || $a <= 1 && ! ( $b >= 2 )){", "if(!( $f > 1 )){", "echo \"y\",PHP_EOL;", "}", "}");
            string global = php.Split('\n').First(l => l.StartsWith("{ global"));
            // The item f, used only in a condition, must still be listed in the function's global
            // line.
            Assert.Matches(@"\$f[,;]", global);
        }
    }
}
