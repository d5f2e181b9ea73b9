namespace  WelsaRex 
{
using System;
using Antlr.Runtime;
using IList 		= System.Collections.IList;
using ArrayList 	= System.Collections.ArrayList;

using IDictionary	= System.Collections.IDictionary;
using Hashtable 	= System.Collections.Hashtable;


[System.CodeDom.Compiler.GeneratedCode("ANTLR", "3.4.1.9004")]
[System.CLSCompliant(false)]
internal class ConnectionStringLexer : Lexer {
    public const int EOF=-1;
    public const int ALPHA=4;
    public const int ALPHANUM=5;
    public const int NUMERIC=6;
    public const int Token_DELIMITER=7;
    public const int Token_EQUAL=8;
    public const int Token_KEYWORD=9;
    public const int Token_VALUE=10;
    public const int WS=11;

    public ConnectionStringLexer() 
    {
    }
    public ConnectionStringLexer(ICharStream input)
		: this(input, new RecognizerSharedState()) {
    }
    public ConnectionStringLexer(ICharStream input, RecognizerSharedState state)
		: base(input, state) {

    }
    

    public override string GrammarFileName {
		get { return "ConnectionStringLexer.g3";} 
    }


    // $ANTLR start "Token_EQUAL"
    [GrammarRule("Token_EQUAL")]
    private void mToken_EQUAL() // throws RecognitionException [2]
    {
    		int _type = Token_EQUAL;
    		int _channel = TokenChannels.Default;
    		// ConnectionStringLexer.g3:72:2: ( '=' )
    		// ConnectionStringLexer.g3:72:4: '='
    		{
    		Match('='); 

    		}

            state.type = _type;
            state.channel = _channel;
        }
    // $ANTLR end "Token_EQUAL"

    // $ANTLR start "Token_DELIMITER"
    [GrammarRule("Token_DELIMITER")]
    private void mToken_DELIMITER() // throws RecognitionException [2]
    {
    		int _type = Token_DELIMITER;
    		int _channel = TokenChannels.Default;
    		// ConnectionStringLexer.g3:76:5: ( ';' )
    		// ConnectionStringLexer.g3:76:7: ';'
    		{
    		Match(';'); 

    		}

            state.type = _type;
            state.channel = _channel;
        }
    // $ANTLR end "Token_DELIMITER"

    // $ANTLR start "ALPHA"
    [GrammarRule("ALPHA")]
    private void mALPHA() // throws RecognitionException [2]
    {
    		// ConnectionStringLexer.g3:81:2: ( 'a' .. 'z' | 'A' .. 'Z' )
    		// ConnectionStringLexer.g3:
    		{
    		if ((input.LA(1) >= 'A' && input.LA(1) <= 'Z') || (input.LA(1) >= 'a' && input.LA(1) <= 'z')) 
    		{
    		    input.Consume();
    		}
    		else 
    		{
    		    MismatchedSetException mse = new MismatchedSetException(null,input);
    		    Recover(mse);
    		    throw mse;
    		}


    		}

        }
    // $ANTLR end "ALPHA"

    // $ANTLR start "NUMERIC"
    [GrammarRule("NUMERIC")]
    private void mNUMERIC() // throws RecognitionException [2]
    {
    		// ConnectionStringLexer.g3:86:2: ( '0' .. '9' )
    		// ConnectionStringLexer.g3:
    		{
    		if ((input.LA(1) >= '0' && input.LA(1) <= '9')) 
    		{
    		    input.Consume();
    		}
    		else 
    		{
    		    MismatchedSetException mse = new MismatchedSetException(null,input);
    		    Recover(mse);
    		    throw mse;
    		}


    		}

        }
    // $ANTLR end "NUMERIC"

    // $ANTLR start "ALPHANUM"
    [GrammarRule("ALPHANUM")]
    private void mALPHANUM() // throws RecognitionException [2]
    {
    		{
    		if ((input.LA(1) >= '0' && input.LA(1) <= '9')||(input.LA(1) >= 'A' && input.LA(1) <= 'Z')||(input.LA(1) >= 'a' && input.LA(1) <= 'z')) 
    		{
    		    input.Consume();
    		}
    		else 
    		{
    		    MismatchedSetException mse = new MismatchedSetException(null,input);
    		    Recover(mse);
    		    throw mse;
    		}


    		}
        }
    // $ANTLR end "ALPHANUM"

    // $ANTLR start "Token_KEYWORD"
    [GrammarRule("Token_KEYWORD")]
    private void mToken_KEYWORD() // throws RecognitionException [2]
    {
    		int _type = Token_KEYWORD;
    		int _channel = TokenChannels.Default;
    		// ConnectionStringLexer.g3:95:2: ( ALPHA ( ALPHANUM )* )
    		// ConnectionStringLexer.g3:95:4: ALPHA ( ALPHANUM )*
    		{
    		mALPHA(); 

    		// ConnectionStringLexer.g3:95:10: ( ALPHANUM )*
    		do 
    		{
    		    int alt2=2;
    		    int LA2_0 = input.LA(1);

    		    if (((LA2_0>='0' && LA2_0<='9')||(LA2_0>='A' && LA2_0<='Z')||(LA2_0>='a' && LA2_0<='z'))) 
    		    {
    		        alt2 = 1;
    		    }

    		    if (alt2 != 1)
    		    {
    		        break;
    		    }

    		    input.Consume();
    		} while (true);


    		}

            state.type = _type;
            state.channel = _channel;
        }
    // $ANTLR end "Token_KEYWORD"

    // $ANTLR start "Token_VALUE"
    [GrammarRule("Token_VALUE")]
    private void mToken_VALUE() // throws RecognitionException [2]
    {
    		int _type = Token_VALUE;
    		int _channel = TokenChannels.Default;
    		// ConnectionStringLexer.g3:99:2: ( '\\'' ( options {greedy=false; } : . | ( '\\'' '\\'' ) )* '\\'' )
    		// ConnectionStringLexer.g3:99:4: '\\'' ( options {greedy=false; } : . | ( '\\'' '\\'' ) )* '\\''
    		{
    		Match('\''); 

    		// ConnectionStringLexer.g3:99:9: ( options {greedy=false; } : . | ( '\\'' '\\'' ) )*
    		do 
    		{
    		    int alt3=3;
    		    int LA3_0 = input.LA(1);

    		    if ((LA3_0=='\'')) 
    		    {
    		        int LA3_1 = input.LA(2);

    		        if ((LA3_1=='\'')) 
    		        {
    		            alt3 = 2;
    		        }


    		    }
    		    else if (((LA3_0>='\u0000' && LA3_0<='&')||(LA3_0>='(' && LA3_0<='\uFFFF'))) 
    		    {
    		        alt3 = 1;
    		    }

    		    if (alt3 == 3)
    		    {
    		        break;
    		    }

    		    switch (alt3) 
    			{
    				case 1 :
    				    // ConnectionStringLexer.g3:101:9: .
    				    {
    				    MatchAny(); 

    				    }
    				    break;
    				case 2 :
    				    // ConnectionStringLexer.g3:102:11: ( '\\'' '\\'' )
    				    {
    				    // ConnectionStringLexer.g3:102:11: ( '\\'' '\\'' )
    				    // ConnectionStringLexer.g3:102:12: '\\'' '\\''
    				    {
    				    Match('\''); 
    				    Match('\''); 

    				    }


    				    }
    				    break;
    		    }
    		} while (true);

    		Match('\''); 

    		}

            state.type = _type;
            state.channel = _channel;
        }
    // $ANTLR end "Token_VALUE"

    // $ANTLR start "WS"
    [GrammarRule("WS")]
    private void mWS() // throws RecognitionException [2]
    {
    		int _type = WS;
    		int _channel = TokenChannels.Default;
    
    		// ConnectionStringLexer.g3:108:2: ( '\\t' | ' ' )
    		// ConnectionStringLexer.g3:
    		{
    		if (input.LA(1) == '\t' || input.LA(1) == ' ') 
    		{
    		    input.Consume();
    		}
    		else 
    		{
    		    MismatchedSetException mse = new MismatchedSetException(null,input);
    		    Recover(mse);
    		    throw mse;
    		}



    		_channel = TokenChannels.Hidden;


    		}

            state.type = _type;
            state.channel = _channel;
        }
    // $ANTLR end "WS"

    override public void mTokens() // throws RecognitionException 
    {
    	// ConnectionStringLexer.g3:1:8: ( Token_EQUAL | Token_DELIMITER | Token_KEYWORD | Token_VALUE | WS )
    	int alt4=5;
    	int LA4_0 = input.LA(1);

    	if (LA4_0 == '=')
    	{
    	    alt4 = 1;
    	}
    	else if (LA4_0 == ';')
    	{
    	    alt4 = 2;
    	}
    	else if ((LA4_0>='A' && LA4_0<='Z')||(LA4_0>='a' && LA4_0<='z'))
    	{
    	    alt4 = 3;
    	}
    	else if (LA4_0 == '\'')
    	{
    	    alt4 = 4;
    	}
    	else if (LA4_0 == '\t' || LA4_0 == ' ')
    	{
    	    alt4 = 5;
    	}
    	else
    	{
    	    NoViableAltException nvae = new NoViableAltException("", 3, 0, input, 1);
    	    throw nvae;
    	}

    	switch (alt4) 
    	{
    	    case 1 :
    	        // ConnectionStringLexer.g3:1:10: Token_EQUAL
    	        {
    	        mToken_EQUAL(); 

    	        }
    	        break;
    	    case 2 :
    	        // ConnectionStringLexer.g3:1:22: Token_DELIMITER
    	        {
    	        mToken_DELIMITER(); 

    	        }
    	        break;
    	    case 3 :
    	        // ConnectionStringLexer.g3:1:38: Token_KEYWORD
    	        {
    	        mToken_KEYWORD(); 

    	        }
    	        break;
    	    case 4 :
    	        // ConnectionStringLexer.g3:1:52: Token_VALUE
    	        {
    	        mToken_VALUE(); 

    	        }
    	        break;
    	    case 5 :
    	        // ConnectionStringLexer.g3:1:64: WS
    	        {
    	        mWS(); 

    	        }
    	        break;

    	}

    }


	protected override void InitDFAs() {
		base.InitDFAs();
	}
}
} // namespace
