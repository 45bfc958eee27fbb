/*
 * Command-line entry point that checks for input and output paths, runs CobolSourceConverter's
 * data and procedure passes over the input, then writes the collected "w01" text to the output
 * file.
 */
using System;
using System.Text;

namespace cobtoc01
{
    public static class Program
    {
          //cobtoc01 INFILE OUTFILE.php
          public static void Main(string[] args)
          {
              if(args.Length<2)
              {
                  Console.WriteLine("usage: cobtoc01 INFILE OUTFILE.php");
                  return;
              }
              //Shift_JIS用
              Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

              CobolSourceConverter.dd_set(args[0]);
              CobolSourceConverter.pd_set(args[0]);
              CobolSourceConverter.open_read_parse();
              CobolSourceConverter.Ftext(args[1],"w01");
          }
    }
}
