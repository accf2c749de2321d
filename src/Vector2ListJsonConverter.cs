using System.Collections.Generic;
using System;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Writes the list as one flat array of numbers, two per vector in x, y order, so two vectors
/// become four numbers.
/// </summary>
public class Vector2ListJsonConverter : JsonConverter {
	public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer ) {
		List <Vector2> vectors = ( List <Vector2> )value;
		writer.WriteStartArray();
		for( int i = 0; i < vectors.Count; i++ ) {
			Vector2 v = vectors[i];
			writer.WriteValue( v.x );
			writer.WriteValue( v.y );
		}
		writer.WriteEndArray();
	}

	public override object ReadJson( JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer ) {
		List <Vector2> vectors = new List <Vector2> ();
		reader.Read();
		while( reader.TokenType != JsonToken.EndArray ) {
			float x = Convert.ToSingle( reader.Value );
			reader.Read();
			float y = Convert.ToSingle( reader.Value );
			reader.Read();
			Vector2 v = new Vector2( x, y );
			vectors.Add( v );
		}
		return vectors;
	}

	public override bool CanConvert( Type objectType ) {
		return( objectType == typeof( List <Vector2> ));
	}
}
