/*
 * Converts a List of Vector3 to and from one flat JSON array with Json.NET, three floats per
 * vector with no nesting.
 */
using System.Collections.Generic;
using System;
using Newtonsoft.Json;
using UnityEngine;

public class Vector3ListJsonConverter : JsonConverter {
	public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer ) {
		List <Vector3> vectors = ( List <Vector3> )value;
		writer.WriteStartArray();
		for( int i = 0; i < vectors.Count; i++ ) {
			Vector3 v = vectors[i];
			writer.WriteValue( v.x );
			writer.WriteValue( v.y );
			writer.WriteValue( v.z );
		}
		writer.WriteEndArray();
	}

	public override object ReadJson( JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer ) {
		List <Vector3> vectors = new List <Vector3> ();
		// Steps from the opening bracket to the first value; [1, 2, 3, 4, 5, 6] reads back as
		// (1,2,3) and (4,5,6), and the loop stops with the reader on EndArray, where Json.NET
		// expects a converter to leave it.
		reader.Read();
		while( reader.TokenType != JsonToken.EndArray ) {
			float x = Convert.ToSingle( reader.Value );
			reader.Read();
			float y = Convert.ToSingle( reader.Value );
			reader.Read();
			float z = Convert.ToSingle( reader.Value );
			reader.Read();
			Vector3 v = new Vector3( x, y, z );
			vectors.Add( v );
		}
		return vectors;
	}

	public override bool CanConvert( Type objectType ) {
		return( objectType == typeof( List <Vector3> ));
	}
}
