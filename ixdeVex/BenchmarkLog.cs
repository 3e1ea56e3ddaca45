/*
 * Writes benchmark results to a file as CSV or as a Matlab script, choosing the format from the
 * file name's extension. BenchmarkLog builds the matching BenchmarkWriter subclass, which callers
 * reach through the Writer property, and closes that writer on Dispose. Each writer opens its
 * StreamWriter in its constructor, so the file is created before any value is written.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using TALVITOR.Utilities;

namespace ixdeVex
{
	public class BenchmarkLog: IDisposable
	{
		internal BenchmarkWriter _writer;
		
		public BenchmarkWriter.WriterType Type
		{
			get { return _writer.Type; }
		}

		public BenchmarkWriter Writer
		{
			get { return _writer; }
		}

		/// <summary>
		/// Pairs DescriptionList and ExtensionList by index, so both must keep the same order and
		/// length; the current entries give "Comma separated values (*.csv)|*.csv|Matlab
		/// (*.m)|*.m|All files (*.*)|*.*".
		/// </summary>
		public static string GetFileFilterList()
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < BenchmarkWriter.ExtensionList.Length; ++i)
			{
				sb.AppendFormat("{0} (*{1})|*{1}|", BenchmarkWriter.DescriptionList[i], BenchmarkWriter.ExtensionList[i]);
			}
			sb.Append("All files (*.*)|*.*");

			return sb.ToString();
		}

		/// <summary>
		/// Matches the extension case-insensitively, so "run.CSV" gets a CSV writer; any other
		/// extension, or none, throws ClException.
		/// </summary>
		public BenchmarkLog(string filename) 
		{
			var extension = Path.GetExtension( filename );
			if ( extension.ToLower() == ".csv" )
			{
				_writer = new BenchmarkCsvWriter( filename );
			}
			else if ( extension.ToLower() == ".m" )
			{
				_writer = new BenchmarkMatlabWriter( filename );
			}
			else
				throw new ClException( "Invalid benchmark file type.\nFile='{0}'", filename );
		}

		#region IDisposable Members

		public virtual void WriteText( string txt )
		{
		}

		public virtual void WriteElement( double item )
		{
		}

		public virtual void Dispose()
		{
			_writer.Close();
		}

		#endregion
	}

	public abstract class BenchmarkWriter
	{
		public enum WriterType
		{
			CommaSeparatedValues,
			Matlab
		};

		internal System.IO.StreamWriter _writer;

		/// <summary>
		/// Builds a new array on each call, so a caller that changes it affects nothing else.
		/// </summary>
		public static string[] ExtensionList
		{
			get
			{
				return new string[]
				{
					".csv",
					".m"
				};
			}
		}

		public static string[] DescriptionList
		{
			get
			{
				return new string[]
				{
					"Comma separated values",
					"Matlab"
				};
			}
		}

		public abstract WriterType Type { get; }

		public abstract void WriteText( string txt, params object[] p );
		public abstract void WriteValue( double item );

		public BenchmarkWriter( string filename )
		{
			_writer = new StreamWriter( filename );
		}

		public virtual void Close()
		{
			_writer.Close();
		}
	}

	public class BenchmarkCsvWriter : BenchmarkWriter
	{
		public override WriterType Type { get { return WriterType.CommaSeparatedValues; } }
		public BenchmarkCsvWriter( string filename)
			: base( filename )
		{

		}

		public override void WriteText( string txt, params object[] p )
		{
			_writer.WriteLine( txt, p );
		}

		public override void WriteValue( double item )
		{
			// Writes with the invariant culture, so the decimal separator is a point and never
			// splits the value into two CSV columns.
			_writer.WriteLine( string.Format( CultureInfo.InvariantCulture, "{0}", item ) );
		}
	}

	public class BenchmarkMatlabWriter : BenchmarkWriter
	{
		public override WriterType Type { get { return WriterType.Matlab; } }

		/// <summary>
		/// Stays true until the first value, so the array header is written once and Close knows
		/// whether to end the array.
		/// </summary>
		bool _firstElement = true;

		public BenchmarkMatlabWriter( string filename )
			: base( filename )
		{

		}

		public override void WriteText( string txt, params object[] p )
		{
			// Puts "%" in front so the line becomes a Matlab comment.
			_writer.WriteLine( txt.Insert( 0, "%" ), p );
		}

		public override void WriteValue( double item )
		{
			if ( _firstElement ) 
			{ 
				_firstElement = false;
				_writer.WriteLine( "rrb = [ ", item ); 
			}
			// Uses three decimals and a trailing comma, so 1.23456 becomes "1.235, ".
			_writer.WriteLine( string.Format( CultureInfo.InvariantCulture, "{0:0.000}, ", item ) );
		}

		public override void Close()
		{
			// A file with no values gets no closing bracket, because its header was never written.
			if ( !_firstElement )
				_writer.WriteLine( "]; " );
			_writer.Close();
		}
	}
}
