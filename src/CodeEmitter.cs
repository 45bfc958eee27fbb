/*
 * Translates one intermediate-language statement at a time into PHP text written to the "w01"
 * output through CobolSourceConverter. proc_codegen splits a statement into tokens, puts the raw
 * words in Rtn and their operand forms in Etn, and hands them to statement, which picks a
 * conversion by the first word and writes indented lines through put. A label line instead
 * rewrites the output at the label's recorded position to open a new function, and queues a call
 * to it in Hout3. The label-to-function tables are built once, on the first call, from
 * CobolSourceConverter.Apro. if_dep carries the nesting depth across calls.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;

namespace cobtoc01
{
    public static class CodeEmitter
    {
          /// <summary>
          /// Capacity of the per-statement token arrays Rtn and Etn.
          /// </summary>
          public const int RTN=1000;//1文のトークン数
          public static string[] Rtn=new string[RTN];//トークン
          /// <summary>
          /// Etn[i] is the operand form of Rtn[i], so the two arrays stay index-aligned: quoted
          /// literals are unchanged, figurative zero and space become values, and data names get a
          /// $.
          /// </summary>
          public static string[] Etn=new string[RTN];//トークンのPHPの形
          /// <summary>
          /// Number of valid entries in Rtn and Etn for the current statement; entries past it are
          /// left from earlier statements, so every lookup is bounded by Rcnt.
          /// </summary>
          static int             Rcnt=0;//トークン数

          public static int    Pcnt=0;//Hout idx
          /// <summary>
          /// if and inline perform raise it, end-if and end-perform lower it, and each new function
          /// resets it to 0; each level is three spaces of indent.
          /// </summary>
          public static int    if_dep=0;//IF、PERFORMの深さ
          public static string dep0="";//字下げ

          public static string[] Para=new string[3000];//節、段落名
          public static int[]    Pa_ichi=new int[3000];//段落名位置
          public static int[]    Pa_kbn=new int[3000];//1 節 0 段落
          public static int      Pa_idx=0;

          /// <summary>
          /// null until func_list builds it. Maps each label to the label that starts its function:
          /// itself for a function start, or the enclosing section for a paragraph inside one.
          /// </summary>
          static Hashtable Hfunc=null;//節、段落名 -> 関数名
          /// <summary>
          /// Function-start labels in source order, so func_calls can call a range of them in
          /// sequence.
          /// </summary>
          static ArrayList Afunc=new ArrayList();//関数名 ソース順
          /// <summary>
          /// go to uses it to decide whether a plain goto stays inside the function being emitted.
          /// </summary>
          static string    Fname="";//今の関数名

          //------------------------------
          // 字下げ dep+addの深さ
          //------------------------------
          public static void if_depth(int add,ref string sx,int dep)
          {
              // Example: dep 2 with add -1 gives three spaces; dep0 keeps the last indent.
              dep0="".PadLeft(3*(dep+add));
              sx=dep0+sx;
          }

          static void put(int add,string sx)
          {
              if_depth(add,ref sx,if_dep);
              // Every emitted line ends in CRLF.
              CobolSourceConverter.Fwrite("w01","",sx+"\r\n");
          }

          //------------------------------
          // 中間言語1文 -> PHP
          //------------------------------
          public static void proc_codegen(int qcnt,string sx)
          {
              CobolSourceConverter.ary_clear();
              string[] sz1=sx.Split(new char[] {' '},StringSplitOptions.RemoveEmptyEntries);
              Rcnt=sz1.Length;
              // An empty line or a bare exit produces no output.
              if(Rcnt==0 || sx=="exit") return;
              // The tables are fixed after the first call, so Apro must already be filled.
              func_list();

              //節、段落名 関数なら書き換え
              if(sx[0]=='_')
              {
                  // The label being handled is taken to be the most recently recorded name in
                  // Para.
                  int p=Pa_idx-1;
                  // A paragraph inside a section maps to its section rather than to itself, so it
                  // opens no function and nothing is written here.
                  if((string)Hfunc[Para[p]]!=Para[p]) return;
                  string sx2="static void "+Para[p]+"()\r\n{\r\n";
                  // For the first function no earlier body is open, so its closing brace goes into
                  // Hout3 to close the last function; each later function closes the previous one
                  // by prefixing a brace.
                  if(CobolSourceConverter.Hout3ix==0)
                  {
                      CobolSourceConverter.Hout3[CobolSourceConverter.Hout3ix++]="}\r\n";//最後の関数を閉じる
                  }else{
                      sx2="}\r\n"+sx2;
                  }
                  // The header replaces the text at the label's recorded output position rather
                  // than being appended.
                  CobolSourceConverter.Frewrite("w01",Pa_ichi[p],sx2);
                  CobolSourceConverter.Hout3[CobolSourceConverter.Hout3ix++]=Para[p]+"();\r\n";
                  Fname=Para[p];
                  // Blocks never span functions, so indentation restarts at zero.
                  if_dep=0;
                  return;
              }

              for(int i=0;i<Rcnt;i++)
              {
                  Rtn[i]=sz1[i];
                  Etn[i]=operand(sz1[i]);
              }
              //変換しない文はコメント
              if(!statement())
              {
                  // An unconverted statement is kept as a comment line so its text still appears
                  // in the output.
                  put(0,"//"+sx.Trim());
              }
          }

          //------------------------------
          // 節、段落名の関数名（ソース順）
          //------------------------------
          static void func_list()
          {
              if(Hfunc!=null) return;
              Hfunc=new Hashtable();
              string fn="";
              for(int i=0;i<CobolSourceConverter.Apro_ix;i++)
              {
                  string sx=CobolSourceConverter.Apro[i];
                  if(sx=="" || sx[0]!='_') continue;
                  string[] sz1=sx.Split(' ');
                  // With no sections every label starts a function; with sections only section
                  // labels do, and each later paragraph maps to the last section seen ("" before
                  // the first). Example: "_s section" then "_s_p" gives Hfunc[_s]=_s,
                  // Hfunc[_s_p]=_s and Afunc=[_s].
                  if(CobolSourceConverter.Hsection.Count==0 || sx.IndexOf(" section")>=0)
                  {
                      fn=sz1[0];
                      Afunc.Add(fn);
                  }
                  Hfunc[sz1[0]]=fn;
              }
          }

          //------------------------------
          // 項目は$付き、ZERO SPACEは値
          //------------------------------
          static string operand(string sx)
          {
              // The token is never empty, because the split removes empty entries.
              if(sx[0]=='"' || sx[0]=='\'') return sx;
              if(sx=="zero" || sx=="zeros" || sx=="zeroes") return "0";
              if(sx=="space" || sx=="spaces") return "\" \"";
              // Each word run that is a key of Hvar gets a $: "a" becomes "$a", while "1" stays
              // "1".
              return Regex.Replace(sx,@"\w+",m => CobolSourceConverter.Hvar.ContainsKey(m.Value) ? "$"+m.Value : m.Value);
          }

          static string join(int a,int b,string sep)
          {
              // Joins Etn[a..b-1] with sep; a==b gives an empty string.
              return string.Join(sep,Etn,a,b-a);
          }

          //------------------------------
          // 文の変換 できなければfalse
          //------------------------------
          static bool statement()
          {
              string sx=string.Join(" ",Rtn,0,Rcnt);
              // These whole-statement forms are matched before the per-verb switch.
              if(sx=="stop run" || sx=="goback" || sx=="exit program")
              {
                  put(0,"exit;");
                  return true;
              }
              // Token positions, or -1 when absent; verbs that need other keywords recompute k.
              int k=Array.IndexOf(Rtn,"to",0,Rcnt);
              int g=Array.IndexOf(Rtn,"giving",0,Rcnt);
              switch(Rtn[0])
              {
              case "continue":
                  return true;
              case "move":
                  // Only the form "move X to Y..." with to at position 2 converts. Each target
                  // gets its own assignment: "move zero to a b" gives $a=0; and $b=0;.
                  if(Rcnt<4 || k!=2) return false;
                  for(int i=3;i<Rcnt;i++) put(0,Etn[i]+"="+Etn[1]+";");
                  return true;
              case "compute":
                  k=Array.IndexOf(Rtn,"=",0,Rcnt);
                  // Targets are tokens 1..k-1, and the expression is every token after =, kept
                  // space-separated.
                  if(k<2) return false;
                  arith(1,k,false,join(k+1,Rcnt," "));
                  return true;
              case "add":
                  // With giving, the sources on both sides of to are summed into the giving
                  // targets: "add a 1 to b giving c" gives $a+1+$b. Without giving, each target
                  // after to adds the sources to itself.
                  if(g>0)
                  {
                      arith(g+1,Rcnt,false,k>0 ? join(1,k,"+")+"+"+join(k+1,g,"+") : join(1,g,"+"));
                  }else if(k>1){
                      arith(k+1,Rcnt,true,"+"+join(1,k,"+"));
                  }else return false;
                  return true;
              case "subtract":
                  k=Array.IndexOf(Rtn,"from",0,Rcnt);
                  if(k<2) return false;
                  // The giving form takes the single token before giving as the minuend: "subtract
                  // 1 a from b giving c" gives $b-1-$a.
                  if(g>0)
                  {
                      arith(g+1,Rcnt,false,Etn[g-1]+"-"+join(1,k,"-"));
                  }else{
                      arith(k+1,Rcnt,true,"-"+join(1,k,"-"));
                  }
                  return true;
              case "multiply":
                  // by must be at position 2. Without giving, each item after by is multiplied by
                  // token 1: "multiply 3 by c" gives $c*3.
                  if(Rcnt<4 || Rtn[2]!="by") return false;
                  if(g>0)
                  {
                      arith(g+1,Rcnt,false,Etn[1]+"*"+Etn[g-1]);
                  }else{
                      arith(3,Rcnt,true,"*"+Etn[1]);
                  }
                  return true;
              case "divide":
                  if(Rcnt<4) return false;
                  // into divides the targets, or the operand before giving, by token 1; by with
                  // giving divides token 1 by that operand; by without giving is not converted.
                  if(Rtn[2]=="into" && g<0)
                  {
                      arith(3,Rcnt,true,"/"+Etn[1]);
                  }else if(Rtn[2]=="into" && g>0){
                      arith(g+1,Rcnt,false,Etn[g-1]+"/"+Etn[1]);
                  }else if(Rtn[2]=="by" && g>0){
                      arith(g+1,Rcnt,false,Etn[1]+"/"+Etn[g-1]);
                  }else return false;
                  return true;
              case "if":
                  put(0,"if("+cond(1)+"){");
                  if_dep++;
                  return true;
              case "else":
                  // Outdents one level so else lines up with its if.
                  put(-1,"}else{");
                  return true;
              case "end-if":
              case "end-perform":
                  // The depth drops before writing, so the brace aligns with the line that opened
                  // the block.
                  if_dep--;
                  put(0,"}");
                  return true;
              case "perform":
                  string calls="";
                  // k is where the loop clause starts: 1 for an inline perform, 2 after one name,
                  // 4 after "name thru name".
                  k=1;
                  if(Rcnt>1 && Hfunc.ContainsKey(Rtn[1]))
                  {
                      k=(Rcnt>3 && (Rtn[2]=="thru" || Rtn[2]=="through")) ? 4 : 2;
                      calls=func_calls(Rtn[1],Rtn[k-1]);
                      // An empty call list means an unknown or reversed range, which is left
                      // unconverted.
                      if(calls=="") return false;
                  }
                  sx=loop_head(k);
                  // null means an unrecognized clause; an empty clause with no calls leaves
                  // nothing to emit.
                  if(sx==null || sx=="" && calls=="") return false;
                  // Three shapes: an inline loop opens a block that end-perform closes, a plain
                  // call list is written alone, or a loop wraps the calls on one indented line.
                  if(calls=="")
                  {
                      //インラインPERFORM END-PERFORMまで
                      put(0,sx);
                      if_dep++;
                  }else if(sx==""){
                      put(0,calls);
                  }else{
                      put(0,sx);
                      put(1,calls);
                      put(0,"}");
                  }
                  return true;
              case "go":
                  if(Rcnt!=3 || Rtn[1]!="to" || !Hfunc.ContainsKey(Rtn[2])) return false;
                  // A target that starts a function is called and the current function returns; a
                  // paragraph in the current function becomes a goto; a paragraph in another
                  // function is not converted.
                  if(Afunc.Contains(Rtn[2]))
                  {
                      put(0,Rtn[2]+"();");
                      put(0,"return;");
                  }else if((string)Hfunc[Rtn[2]]==Fname){
                      put(0,"goto "+Rtn[2]+";");
                  }else return false;
                  return true;
              case "display":
                  put(0,"echo "+join(1,Rcnt,",")+",PHP_EOL;");
                  return true;
              case "set":
                  // "set X to Y" assigns; "set X up by N" and "set X down by N" become X=X+N and
                  // X=X-N.
                  if(Rcnt==4 && k==2)
                  {
                      put(0,Etn[1]+"="+Etn[3]+";");
                  }else if(Rcnt==5 && Rtn[3]=="by" && (Rtn[2]=="up" || Rtn[2]=="down")){
                      put(0,Etn[1]+"="+Etn[1]+(Rtn[2]=="up" ? "+" : "-")+Etn[4]+";");
                  }else return false;
                  return true;
              }
              return false;
          }

          //------------------------------
          // 演算結果の格納 k..e-1の受け側へ（self 受け側+expr）
          // ROUNDEDはKes桁で丸め、なければ数字Kes 0は整数部
          //------------------------------
          static void arith(int k,int e,bool self,string expr)
          {
              string val="";
              // Targets are Rtn[k..e-1]; a rounded token qualifies the target before it and is
              // itself skipped.
              for(int i=k;i<e;i++)
              {
                  if(Rtn[i]=="rounded") continue;
                  string wk=(self ? Etn[i] : "")+expr;
                  // Looks up the target so that PictureClause and Scale describe it for the next
                  // lines.
                  CobolSourceConverter.Hvarsh(Rtn[i],ref val);
                  string pic=CobolSourceConverter.PictureClause;
                  int kes=CobolSourceConverter.Scale;
                  CobolSourceConverter.suji_chk_arith(pic,ref wk);
                  // c with picture 9(3)v99, scale 2 and rounded gives round(...,2); a with 9(3)
                  // and scale 0 gives intval($a+1); a picture containing x, like s, stays
                  // unwrapped.
                  if(i+1<e && Rtn[i+1]=="rounded")
                  {
                      wk="round("+wk+","+kes+")";
                  }else if(pic!="" && pic.IndexOf("x")<0 && kes==0){
                      wk="intval("+wk+")";
                  }
                  put(0,Etn[i]+"="+wk+";");
              }
          }

          //------------------------------
          // 条件 = not and or -> == != && ||
          //------------------------------
          static string cond(int k)
          {
              string sx="";
              // 1 while a "!(" opened for a NOT on a relation is still waiting for its closing
              // bracket.
              int nt=0;//NOT 1関係条件の括弧
              for(int i=k;i<Rcnt;i++)
              {
                  string wk=Etn[i];
                  // A pending "!(" closes before the next and, or, or ")" so the NOT covers only
                  // its own relation: "not f > 1" gives "!( $f > 1 )".
                  if(nt==1 && (Rtn[i]=="and" || Rtn[i]=="or" || Rtn[i]==")"))
                  {
                      sx=sx+" )";
                      nt=0;
                  }
                  if(Rtn[i]=="then") continue;
                  if(Rtn[i]=="=") wk="==";
                  if(Rtn[i]=="and") wk="&&";
                  if(Rtn[i]=="or") wk="||";
                  if(Rtn[i]=="not")
                  {
                      string nx=(i+1<Rcnt) ? Rtn[i+1] : "";
                      // not before =, > or < folds into the opposite operator and consumes it, so
                      // "not >" becomes <=; not before "(" relies on the source's own brackets.
                      if(nx=="="){ wk="!="; i++; }
                      else if(nx==">"){ wk="<="; i++; }
                      else if(nx=="<"){ wk=">="; i++; }
                      else if(nx=="("){ wk="!"; }
                      else{ wk="!("; nt=1; }
                  }
                  sx=sx+" "+wk;
              }
              // Closes a NOT still open at the end of the condition.
              if(nt==1) sx=sx+" )";
              return sx.Trim();
          }

          //------------------------------
          // PERFORMのループ k以降 なし"" 不明null
          //------------------------------
          static string loop_head(int k)
          {
              // No clause after the names means a single pass with no loop.
              if(k==Rcnt) return "";
              if(k+2==Rcnt && Rtn[k+1]=="times")
              {
                  // The counter name carries the depth so nested inline times loops get distinct
                  // variables: "perform _q 3 times" at depth 0 gives for($_t0=3;$_t0 > 0;$_t0--){.
                  string t="$_t"+if_dep;
                  return "for("+t+"="+Etn[k]+";"+t+" > 0;"+t+"--){";
              }
              if(Rtn[k]=="until") return "while(!("+cond(k+1)+")){";
              // Needs "varying X from A by B until" plus at least one condition token; the loop
              // runs while the condition is false.
              if(Rtn[k]=="varying" && k+7<Rcnt && Rtn[k+2]=="from" && Rtn[k+4]=="by" && Rtn[k+6]=="until")
              {
                  string x=Etn[k+1];
                  return "for("+x+"="+Etn[k+3]+";!("+cond(k+7)+");"+x+"="+x+"+"+Etn[k+5]+"){";
              }
              return null;
          }

          //------------------------------
          // NAME(関数)からNAME2の関数までの呼び出し
          //------------------------------
          static string func_calls(string name,string name2)
          {
              string sx="";
              if(!Hfunc.ContainsKey(name2)) return "";
              // The range ends at the function holding name2, so thru a paragraph inside a section
              // runs through that whole section.
              int e=Afunc.IndexOf(Hfunc[name2]);
              // name is looked up directly in Afunc; if it is not a function start, or it comes
              // after e, the loop doesn't run and the result is empty. "perform _q thru _r" gives
              // "_q();_r();".
              for(int i=Afunc.IndexOf(name);i>=0 && i<=e;i++) sx=sx+Afunc[i]+"();";
              return sx;
          }
    }
}
