using System;
using System.Collections.Generic;
using System.Linq;
using Antlr.Runtime;
using Microsoft.WindowsAzure.Storage;
using Amazon;

namespace WelsaRex
{
    /// <summary>
    /// Class to manage container path resolution. 
    /// </summary>
    internal partial class ConnectionStringParser
    {
        /// <summary>
        /// Converts a textual container connection string to its constituent members
        /// </summary>
        /// <param name="ConnectionStringIn">Text to resolve into a dictionary</param>
        /// <returns>Returns the dictionary that results from the input string</returns>
        /// <example>
        /// <code>
        ///     // Resolve an S3 container connection string
        ///     Dictionary&lt;string, string&gt; ContainerPieces = ConnectionStringParser.Parse("S3Endpoint=s3.storage.example;S3AccessKeyId=ACCESS_KEY_ID_PLACEHOLDER;S3SecretKey=SECRET_KEY_PLACEHOLDER;StoreContainerName=files;StoreVirtualFolder=bills/;StoreProbeFilename=credentials.test");
        /// </code>
        /// </example>
        public static Dictionary<string, string> Parse(string ConnectionStringIn)
        {
            // Keys map to values; the caller picks out the settings it needs by key.
            Dictionary<string, string> returnValue = new Dictionary<string, string>();

            ConnectionStringLexer lexer = new ConnectionStringLexer(new Antlr.Runtime.ANTLRStringStream(ConnectionStringIn));

            // Build a tokenstream from the lexer
            CommonTokenStream tokens = new CommonTokenStream(lexer);

            // Create the parser from the tokenstream
            ConnectionStringParser parser = new ConnectionStringParser(tokens);

            AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, CommonToken> astVal;
            astVal = parser.parseConnectionString();

            Antlr.Runtime.Tree.CommonTree tree = astVal.Tree;       // tree - contains the AST

            // A null tree means the parser built nothing. This is the only parse failure that is
            // raised here as an exception.
            if (tree == null)
            {
                throw new Exception("Invalid cloud container connection string.");
            }

            // Get the container portion
            foreach (Antlr.Runtime.Tree.CommonTree Child in tree.Children)
            {
                // Each child is an ENTRY node built by the entry rule: child 0 is the keyword and
                // child 1 is the value.
                string Key = Child.Children[0].Text;
                string Value = Child.Children[1].Text;

                // A value wrapped in single quotes loses the outer pair, so 'a;b' becomes a;b.
                if (Value.StartsWith("'") && Value.EndsWith("'"))
                    Value = Value.Substring(1, Value.Length - 2);

                // A doubled quote stands for one quote, so it''s becomes it's. This also applies
                // to values that were not quoted.
                Value = Value.Replace("''", "'");

                // Add throws on a repeated key, so each key may appear only once per string.
                returnValue.Add(Key, Value);
            } // foreach Child

            return returnValue;
        } // Parse
    }
}
