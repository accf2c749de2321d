/*
 * Converts a List of Color32 to and from one flat JSON array with Json.NET, four bytes per entry
 * in r, g, b, a order, read back in that same order.
 */
using System.Collections.Generic;
using System;
using Newtonsoft.Json;
using UnityEngine;

public class Color32ListJsonConverter : JsonConverter {
	public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer ) {
		List <Color32> colors = ( List <Color32> )value;
		writer.WriteStartArray();
		for( int i = 0; i < colors.Count; i++ ) {
			Color32 c = colors[i];
			writer.WriteValue( c.r );
			writer.WriteValue( c.g );
			writer.WriteValue( c.b );
			writer.WriteValue( c.a );
		}
		writer.WriteEndArray();
	}

	public override object ReadJson( JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer ) {
		List <Color32> colors = new List <Color32> ();
		reader.Read();
		while( reader.TokenType != JsonToken.EndArray ) {
			// Json.NET hands whole numbers over as long, so Convert narrows them; a value outside
			// 0 to 255 makes Convert.ToByte throw OverflowException.
			byte r = Convert.ToByte( reader.Value );
			reader.Read();
			byte g = Convert.ToByte( reader.Value );
			reader.Read();
			byte b = Convert.ToByte( reader.Value );
			reader.Read();
			byte a = Convert.ToByte( reader.Value );
			reader.Read();
			Color32 c = new Color32( r, g, b, a );
			colors.Add( c );
		}
		return colors;
	}

	public override bool CanConvert( Type objectType ) {
		return( objectType == typeof( List <Color32> ));
	}
}
