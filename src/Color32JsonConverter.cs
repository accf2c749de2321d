using System;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Writes one colour as a flat array of four numbers in r, g, b, a order.
/// </summary>
public class Color32JsonConverter : JsonConverter {
	public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer ) {
		Color32 c = ( Color32 )value;
		writer.WriteStartArray();
		writer.WriteValue( c.r );
		writer.WriteValue( c.g );
		writer.WriteValue( c.b );
		writer.WriteValue( c.a );
		writer.WriteEndArray();
	}

	public override object ReadJson( JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer ) {
		reader.Read();
		byte r = Convert.ToByte( reader.Value );
		reader.Read();
		byte g = Convert.ToByte( reader.Value );
		reader.Read();
		byte b = Convert.ToByte( reader.Value );
		reader.Read();
		byte a = Convert.ToByte( reader.Value );
		// Leaves the reader on the end array token.
		reader.Read();
		return new Color32( r, g, b, a );
	}

	public override bool CanConvert( Type objectType ) {
		return( objectType == typeof( Color32 ));
	}
}
