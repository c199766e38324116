/*
 * Parses a single line of MLang text into an object tree: an expression, a list of literal values,
 * or one command. It is a hand-written recursive-descent parser. Its lexer and grammar share one
 * cursor: index points at the current character of radek, and symbol holds that character's class,
 * refreshed by ctiAtom. Each public entry point resets the cursor to -1, reads the first atom,
 * runs one grammar routine and then requires the cursor to have reached the end of the line. As a
 * rule, the reading routines expect symbol to describe radek[index] on entry and leave both on the
 * first character they did not consume.
 */
using System;

namespace MSQL.MLang
{
  /// <summary>
  /// Lexikalní a syntaktický analýzator MLang skriptù.
  /// </summary>
  public class MLanguageParser
  {
    #region enums

    /// <summary>
    /// Rùzné symboly (token)
    /// </summary>
    private enum Vstupy
    {
      /// <summary>
      /// Classes of single characters, as produced by ctiAtom; numbers, names and strings are
      /// assembled afterwards by the cti routines scanning radek directly.
      /// </summary>
      rovno,        // =
      striska,      // ^
      lkZavorka,    // (
      pkZavorka,    // )
      lhZavorka,    // [
      phZavorka,    // ]
      uvozovky,     // "
      dolar,        // $
      carka,        // ,
      prommena,     // any chars
      mezera,       // \s
      cislo,        // [0-9]+
      cislice,      // [0-9]
      pismeno,      // [a-z]
      procento,     // % (GLB podporuje promennou v LVN zapis % a vyhleda %^)
      text,	        // "longString
      konec,        // \n
      plus,         // +
      minus,        // -
      krat,         // *
      deleno,       // /
      svislitko,    // |
      tecka         // .
    }

    #endregion

    #region ctors

    public MLanguageParser()
    {
    }

    #endregion


    #region private members

    /// <summary>
    /// Shared cursor state for the current line; every Parse call overwrites it, so one instance
    /// can parse only one line at a time.
    /// </summary>
    private int index;
    private string radek;
    /// <summary>
    /// Class of radek[index], or konec once index has reached radek.Length.
    /// </summary>
    private Vstupy symbol;

    #endregion

    #region ParseExpression

    /// <summary>
    /// Example: "a+1" fails the end check, because Vyraz reads only the variable a and leaves
    /// symbol at plus; there are no binary operators.
    /// </summary>
    public IExpression ParseExpression(string radek)
    {
      this.radek = radek;

      // Starting at -1 lets the increment in ctiAtom land on the first character; an empty line
      // yields konec at once.
      index = -1;
      ctiAtom();

      IExpression expression = Vyraz();

      if (symbol != Vstupy.konec)
        throw new MLangParserException("spatne ukonceny radek..");

      return expression;
    }

    #endregion

    #region ParseMValues

    /// <summary>
    /// Accepts only comma-separated literals with no spaces, e.g. 1,"x",-2.5 gives three values.
    /// </summary>
    public MValue[] ParseMValues(string radek)
    {
      this.radek = radek;

      index = -1;
      ctiAtom();

      MValue[] retval = ctiMValues();

      if (symbol != Vstupy.konec)
        throw new MLangParserException("spatne ukonceny radek..");

      return retval;
    }

    #endregion

    #region Prikaz

    /// <summary>
    /// The line must hold exactly one command, and no whitespace between tokens is skipped.
    /// </summary>
    public ICommand ParseXecute(string radek)
    {
      this.radek = radek;

      index = -1;
      ctiAtom();

      ICommand cmd = Prikaz();

      if (symbol != Vstupy.konec)
        throw new MLangParserException("spatne ukonceny radek..");

      return cmd;
    }

    #endregion

    #region lexikalni analyzator

    /// <summary>
    /// Cteni dalšího atomu
    /// </summary>
    private void ctiAtom()
    {
      index++;
      if (index >= radek.Length)
      {
        // Past the end, index is clamped to radek.Length, so repeated calls keep returning konec
        // and index-based checks see the end of the line.
        index = radek.Length;
        symbol = Vstupy.konec;
        return;
      }

      char c = radek[index];

      switch (c)
      {
        case '-':
          symbol = Vstupy.minus;
          break;
        case '+':
          symbol = Vstupy.plus;
          break;
        case '\"':
          symbol = Vstupy.uvozovky;
          break;
        case '$':
          symbol = Vstupy.dolar;
          break;
        case '^':
          symbol = Vstupy.striska;
          break;
        case ',':
          symbol = Vstupy.carka;
          break;
        case '(':
          symbol = Vstupy.lkZavorka;
          break;
        case '[':
          symbol = Vstupy.lhZavorka;
          break;
        case ')':
          symbol = Vstupy.pkZavorka;
          break;
        case ']':
          symbol = Vstupy.phZavorka;
          break;
        case '|':
          symbol = Vstupy.svislitko;
          break;
        case '%':
          symbol = Vstupy.procento;
          break;
        case '=':
          symbol = Vstupy.rovno;
          break;
        case '.':
          symbol = MLanguageParser.Vstupy.tecka;
          break;
        default:
          // A character outside this set is rejected only when it becomes the current atom; inside
          // a quoted string, characters are read by ctiText directly and never reach here.
          if (Char.IsWhiteSpace(c))
            symbol = Vstupy.mezera;
          else if (Char.IsDigit(c))
            symbol = Vstupy.cislice;
          else if (Char.IsLetter(c))
            symbol = Vstupy.pismeno;
          else
            throw new MLangParserException(string.Format("na pozici {0} je neocekavany symbol", index));
          break;
      }
    }

    /// <summary>
    /// Cteni celého cisla (nove i s unárním minus)
    /// </summary>
    /// <returns></returns>
    private decimal ctiCeleCislo()
    {
      decimal value;

      // A leading sign is skipped by moving index directly, without ctiAtom, because ctiCislice
      // scans radek itself from index. Example: "-12" gives -12, "+3" gives 3, and "--1" fails
      // because the second '-' is not a digit.
      if (symbol == Vstupy.minus)
      {
        index++;
        value = -ctiCislice();
      }
      else
      {
        if (symbol == Vstupy.plus)
        {
          index++;
        }
        value = ctiCislice();
      }

      return value;
    }

    /// <summary>
    /// Cteni celého cisla - jen kladne
    /// </summary>
    /// <returns></returns>
    private decimal ctiCislice()
    {
      // Digits are accumulated as one integer while div counts the digits after the dot. Example:
      // "12.50" gives result 1250 and div 100, so 12.5; ".5" gives 5 / 10 = 0.5.
      decimal result = 0;
      int start = index;
      decimal div = 1;
      bool floatDelta = false;

      for (;
           (index < radek.Length) && (Char.IsDigit(radek, index) || (radek[index] == '.'));
           index++
        )
      {
        if (radek[index] == '.')
        {
          floatDelta = true;
        }
        else
        {
          if (result > Decimal.MaxValue || result < Decimal.MinValue)
            throw new MLangParserException(string.Format("cislo {0} je asi mimo rozsah int32", start));

          result *= 10;
          result += radek[index] - '0';

          if (floatDelta)
          {
            div *= 10;
          }
        }
      } //for

      result = result / div;

      // Fails when the first character is neither a digit nor a dot.
      if (index == start)
        throw new MLangParserException(string.Format("Bylo ocekavano cislo na pozici {0}", start));

      // index now points one past the number; stepping back lets ctiAtom re-read that character
      // and set symbol for it.
      index--; // not end
      ctiAtom();

      return result;
    }

    /// <summary>
    /// Reads a routine reference as a run of letters, digits, '^' and '%' starting at the current
    /// character, e.g. "^GLUPOV" in d ^GLUPOV("AHOJ",12). Returns null without moving when the
    /// current character cannot start such a run.
    /// </summary>
    private string ctiEntryRef()
    {
      int iIndexStart = index;
      char c = index < radek.Length ? radek[index] : '\0';
      if (index < radek.Length)
      {
        if (Char.IsLetterOrDigit(c) || c == '^' || c == '%')
        {
          c = ++index < radek.Length ? radek[index] : '\0';
          while (index < radek.Length && (Char.IsLetterOrDigit(c) || c == '^' || c == '%'))
          {
            c = ++index < radek.Length ? radek[index] : '\0';
          };
          // Step back so that ctiAtom classifies the character that ended the run; the substring
          // then spans from the start up to that character.
          index--;
          ctiAtom();
          return radek.Substring(iIndexStart, index - iIndexStart);
        }
      }
      return null;
    }

    /// <summary>
    /// Cteni nazvu promenne. Navíc i namespace v promenne. NS ^[NAMESPACE]Promenna
    /// </summary>
    private GlobalVariable ctiGlobalniPromennou()
    {
      // Accepts ^name, ^name(sub,...) and an optional quoted namespace right after the caret,
      // opened by '|' or '[' and closed by '|' or ']', e.g. ^|"NS"|G(1) or ^["NS"]G. Without
      // parentheses, the subscript list is empty rather than null.
      string ns = null;
      string name;
      IExpression[] subscripts = null;
      srovnani('^');

      if (symbol == Vstupy.svislitko || symbol == Vstupy.lhZavorka)
      {
        // Skip the opener so that ctiText finds the quote at index.
        ctiAtom();
        ns = ctiText();
        if (symbol != Vstupy.svislitko && symbol != Vstupy.phZavorka)
        {
          throw new MLangParserException("za namespace chybi | nebo ]");
        }

        ctiAtom();
      }

      name = ctiVar();

      if (symbol == Vstupy.lkZavorka)
      {
        subscripts = ctiVarParametry();
      }
      else
      {
        subscripts = new IExpression[] { };
      }

      return new GlobalVariable(ns, name, subscripts);
    }

    /// <summary>
    /// Dispatches on the first character: '^' starts a global variable, and a letter or '%' starts
    /// a local one; anything else throws.
    /// </summary>
    private IVariable ctiIVariable()
    {
      switch (symbol)
      {
        case Vstupy.striska:
          // Globální proměnná
          return ctiGlobalniPromennou();
        case Vstupy.procento:
        case Vstupy.pismeno:
          // Lokální proměnná
          return ctiLokalniPromennou();
      }
      throw new MLangParserException("na pozici " + (index + 1) + " byla ocekavana promenna");
    }

    /// <summary>
    /// Reads a by-reference argument written as .name or .^name and wraps the variable in the
    /// matching ByRef type.
    /// </summary>
    private IVariable ctiIVariableByRef()
    {
      srovnani('.');
      IVariable obj = ctiIVariable();
      if (obj is GlobalVariable)
      {
        return new GlobalVariableByRef(obj as GlobalVariable);
      }
      else if (obj is LocalVariable)
      {
        return new LocalVariableByRef(obj as LocalVariable);
      }
      return null;
    }

    private LocalVariable ctiLokalniPromennou()
    {
      string name;
      IExpression[] subscripts = null;

      name = ctiVar();

      if (symbol == Vstupy.lkZavorka)
      {
        subscripts = ctiVarParametry();
      }
      else
      {
        subscripts = new IExpression[] { };
      }

      return new LocalVariable(name, subscripts);
    }

    /// <summary>
    /// Only literals are allowed here. A quoted string still becomes a number when its content
    /// parses as one, because the MValue(string) constructor converts it, e.g. "5" yields Number 5.
    /// Unlike in Vyraz, a value starting with '.' is rejected.
    /// </summary>
    private MValue ctiMValue()
    {
      switch (symbol)
      {
        case Vstupy.uvozovky:
          return new MValue(ctiText());
        case Vstupy.cislice:
        case Vstupy.plus:
        case Vstupy.minus:
          return new MValue(ctiCeleCislo());
      }
      throw new MLangParserException("na pozici " + (index + 1) + " bylo ocekavano cislo nebo text");
    }

    /// <summary>
    /// The list must run to the end of the line; the Queue keeps the values in input order for
    /// CopyTo.
    /// </summary>
    private MValue[] ctiMValues()
    {
      MValue[] retval;

      System.Collections.Queue queue = new System.Collections.Queue(8);
      queue.Enqueue(ctiMValue());

      while (symbol == Vstupy.carka)
      {
        ctiAtom();
        queue.Enqueue(ctiMValue());
      }

      if (symbol == Vstupy.konec)
      {
        retval = new MValue[queue.Count];
        queue.CopyTo(retval, 0);

        ctiAtom();
      }
      else
      {
        queue.Clear();
        throw new MLangParserException(string.Format("Bylo ocekavan \"konec radky\" na pozici {0}", index));
      }

      return retval;
    }

    /// <summary>
    /// Reads a function name such as $p or $piece: '$', then a letter, then letters or digits,
    /// returned together with the dollar sign; otherwise returns null.
    /// </summary>
    private string ctiNazevFce()
    {
      int start = index;
      if ((radek[index++] == '$') &&
        (index < radek.Length) && Char.IsLetter(radek, index))
      {
        index++;
        while (index < radek.Length && Char.IsLetterOrDigit(radek, index))
          index++;

        index--;
        ctiAtom();
        return radek.Substring(start, index - start);
      }
      return null;
    }

    /// <summary>
    /// Reads a parenthesised, comma-separated argument list with at least one argument, so "()"
    /// fails in Vyraz. With ByRef set, an argument starting with '.' is read as a by-reference
    /// variable; every other argument is a full expression.
    /// </summary>
    private IArgument[] ctiParametry(bool ByRef)
    {
      srovnani('(');

      IArgument[] retval;

      System.Collections.Queue queue = new System.Collections.Queue(8);
      if ((symbol == Vstupy.tecka) && ByRef)
      {
        queue.Enqueue(ctiIVariableByRef());
      }
      else
      {
        queue.Enqueue(Vyraz());
      }

      while (symbol == Vstupy.carka)
      {
        ctiAtom();
        if ((symbol == Vstupy.tecka) && ByRef)
        {
          queue.Enqueue(ctiIVariableByRef());
        }
        else
        {
          queue.Enqueue(Vyraz());
        }
      }

      if (symbol == Vstupy.pkZavorka)
      {
        retval = new IArgument[queue.Count];
        queue.CopyTo(retval, 0);

        ctiAtom();
      }
      else
      {
        throw new MLangParserException(string.Format("Bylo ocekavana \",\" nebo \")\" na pozici {0}", index));
      }

      return retval;
    }

    /// <summary>
    /// Reads a quoted string starting at its opening quote; a doubled quote inside stands for one
    /// quote character. Example: "a""b" returns a"b. The inner loop stops at each quote, and when
    /// the next character is another quote, the outer loop continues and prepends one quote to the
    /// next segment.
    /// </summary>
    private string ctiText()
    {
      string result = "";
      if (index >= radek.Length || radek[index] != '\"')
      {
        throw new MLangParserException(string.Format("Na pozici {0} je ocekavan text zacinajici uvozovkama", index));
      }
      else
      {
        int start = ++index;
        while (true)
        {
          if (start < index)
            result += "\"";

          while (index < radek.Length && radek[index] != '\"')
            result += radek[index++].ToString();

          // Step past the quote that stopped the scan; if that quote was the last character, the
          // string is complete.
          index++;

          if (index >= radek.Length)
            break;

          if (radek[start = index++] != '\"')
            break;
        }

        // Back up so that index rests on the closing quote. After a normal break, index sits one
        // past the character that follows the quote, so a second step back is needed.
        index--;
        if (index < radek.Length && radek[index] != '\"')
        {
          index--;
        }

        // Reached only when the closing quote is missing: index is then radek.Length, and the
        // error reports the start position.
        if (index >= radek.Length || radek[index] != '\"')
        {
          index = start;
          throw new MLangParserException(string.Format("Chybi druhe uvozovky k mistu {0}", start));
        }

        ctiAtom();
      }

      return result;
    }

    /// <summary>
    /// Reads a variable name: an optional '%', then a letter, then letters or digits, e.g. %x1.
    /// </summary>
    private string ctiVar()
    {
      int start = index;

      if (radek[index] == '%')
        index++;

      if ((index < radek.Length) && Char.IsLetter(radek, index))
      {
        index++;
        while (index < radek.Length && Char.IsLetterOrDigit(radek, index))
          index++;

        index--;
        ctiAtom();

      }

      return radek.Substring(start, index - start);
    }

    /// <summary>
    /// Subscripts are full expressions; as in ctiParametry, at least one is required.
    /// </summary>
    private IExpression[] ctiVarParametry()
    {
      srovnani('(');

      IExpression[] retval;

      System.Collections.Queue queue = new System.Collections.Queue(8);
      queue.Enqueue(Vyraz());

      while (symbol == Vstupy.carka)
      {
        ctiAtom();
        queue.Enqueue(Vyraz());
      }

      if (symbol == Vstupy.pkZavorka)
      {
        retval = new IExpression[queue.Count];
        queue.CopyTo(retval, 0);
        queue.Clear();

        ctiAtom();
      }
      else
      {
        queue.Clear();
        throw new MLangParserException(string.Format("Bylo ocekavana \")\" na pozici {0}", index));
      }

      return retval;
    }

    /// <summary>
    /// Peeks at the character after the current one without moving the cursor; returns false at the
    /// end of the line.
    /// </summary>
    private bool dalsiZnak(char znak)
    {
      return (index + 1 >= radek.Length ? false : (radek[index + 1] == znak));
    }

    #endregion

    #region syntakticka analyza

    #region Prikazy

    /// <summary>
    /// A command is a single lower-case letter followed by exactly one space, so "set a=1", "S a=1"
    /// and "s  a=1" all fail.
    /// </summary>
    private ICommand Prikaz()
    {
      if (symbol != Vstupy.pismeno)
        throw new MLangParserException(string.Format("Byl ocekavan prikaz na pozici {0}", index));

      switch (radek[index])
      {
        //
        // w Write !!!
        //
        case 'w':
          ctiAtom();
          srovnani(' ');

          return new WriteCommand(Vyraz());


        //
        // s Set !!!
        // s a=1
        // s ^GLOBAL=12
        //
        case 's':
          ctiAtom();
          srovnani(' ');

          // The left side is parsed as an ordinary expression and must turn out to implement
          // ILValue; '=' must follow it directly, e.g. s ^G(1)=12.
          IExpression left = this.Vyraz();
          ILValue lvalue;
          if (left is ILValue)
          {
            lvalue = (ILValue)left;
          }
          else
          {
            throw new MLangParserException("Výraz na levé straně není LValue.");
          }
          this.srovnani('=');
          IExpression expression = this.Vyraz();

          return new SetCommand(lvalue, expression);


        //
        // k Kill !!!
        // asdf		Deletes the value of local variable asdf and all descendants.
        // a( 1,2 )	Deletes the value of local variable a(1,2) and all descendants.
        // ^a( 1,2 )	Deletes the value of global variable ^a(1,2) and all descendants.
        //
        case 'k':
          ctiAtom();
          srovnani(' ');

          // Kill takes exactly one variable, local or global, with optional subscripts.
          return new KillCommand(ctiIVariable());

        //
        // d Do !!!
        // d ^GLUPOV("AHOJ",12)
        //
        case 'd':
          ctiAtom();
          srovnani(' ');

          // The routine reference must be followed directly by a parenthesised argument list,
          // whose arguments may be passed by reference with a leading dot, as in d ^R(.x,1).
          string funcname = ctiEntryRef();
          IArgument[] arguments = ctiParametry(true);
          return new DoCommand(funcname, arguments);

        default:
          throw new MLangParserException(string.Format("Neznamy prikaz na pozici {0}", index));
      }
    }

    #endregion

    #region pomocne funkce pro analyzator

    /// <summary>
    /// Checks the raw character at index rather than symbol, so it can require one specific
    /// character such as '=' or a space; on success it advances to the next atom.
    /// </summary>
    private void srovnani(char znak)
    {
      if (index < radek.Length && radek[index] == znak)
        ctiAtom();
      else
        throw new MLangParserException(string.Format("na pozici {0} byl ocekavan znak {1}", index, znak));
    }

    #endregion

    #region Vyraz

    /// <summary>
    /// Parses one primary term: a string, a number, a $ function call or a variable. There are no
    /// operators or parenthesised groups, so an expression ends at the first character this switch
    /// does not consume.
    /// </summary>
    private IExpression Vyraz()
    {
      switch (symbol)
      {
        //
        // "Ahoj", Text retezec
        //
        case Vstupy.uvozovky:
          return new MValue(ctiText());

        //
        // + , -, 123 Cele cislo
        //
        case Vstupy.plus:
        case Vstupy.minus:
        case Vstupy.cislice:
        case Vstupy.tecka:
          return new MValue(ctiCeleCislo());

        //
        // cokoli za '$'
        //
        case Vstupy.dolar:
          // $$ marks an extrinsic call: both dollar signs are consumed and the name read by
          // ctiEntryRef is prefixed with "$$" again, e.g. $$REF(.x) passes x by reference.
          if (dalsiZnak('$'))
          {
            //
            // $$REF(ASD)
            //
            srovnani('$');
            srovnani('$');

            string refd2 = "$$" + ctiEntryRef();
            IArgument[] args2 = ctiParametry(true);
            return new MLang.Function(refd2, args2);
          }


          string s = ctiNazevFce();
          // Intrinsic names match case-sensitively and only in their short form, so $G or $get
          // falls to the default branch and becomes an external Function with value arguments.
          switch (s)
          {
            //
            // $g(^ASD(12))
            //
            case "$g":
              srovnani('(');
              IVariable ivariable = this.ctiIVariable();
              this.srovnani(')');

              return new GetFunction(ivariable);

            //
            // $d Data
            //
            case "$d":
              this.srovnani('(');
              ivariable = this.ctiIVariable();
              this.srovnani(')');

              return new DataFunction(ivariable);
            //
            // $o Order
            //
            case "$o":
              this.srovnani('(');
              ivariable = this.ctiIVariable();
              this.srovnani(',');
              // The second argument of $o must be a literal number, not an expression.
              decimal number = this.ctiCeleCislo();
              this.srovnani(')');

              return new OrderFunction(ivariable, number);

            //
            // $p(a,",",3)
            //
            case "$p":
              this.srovnani('(');
              IExpression inputString = this.Vyraz();
              this.srovnani(',');
              // $p takes any expression as its source but only a literal string delimiter and a
              // literal piece number, e.g. $p(a,",",3).
              string delim = this.ctiText();
              this.srovnani(',');
              number = this.ctiCeleCislo();
              this.srovnani(')');

              return new PieceFunction(inputString, delim, number);


            //
            // ve vsech ostatnich pripadech je to externi fce
            //
            default:
              IArgument[] arguments = ctiParametry(false);
              return new Function(s, arguments);
          }



        //
        // Promenna - jako  promenna^GLOBAL nebo ^GLOBAL
        //
        case Vstupy.striska:
        case Vstupy.pismeno:
        case MLanguageParser.Vstupy.procento:
          return ctiIVariable();
      }

      throw new MLangParserException("na pozici " + (index + 1) + " bylo ocekavano -, fce, (, prom, konst");
    }

    #endregion

    #endregion
  }
}
