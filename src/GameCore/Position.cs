/*
 * Position and Direction wrap a Vector3 and convert implicitly to and from Vector2 and Vector3, so
 * either can be used directly in Unity vector math. Position can also be built from any object,
 * which copies a Component's transform position. A Direction built from two positions is a unit
 * vector, but its operators never renormalize. Any operator that mixes in a Vector2 drops z to 0.
 */
using UnityEngine;



namespace GameCore {
	public struct Position {
		public Vector3 value;
		public Component component;

		public static readonly Position zero;

		/// <summary>
		/// A Component gives a copy of its current transform position and is kept in component. A
		/// boxed Position copies its vector. Anything else, null included, gives the zero vector
		/// and leaves component null.
		/// </summary>
		public Position(object obj) {
			component = obj as Component;
			if (component != null)
				value = component.transform.position;
			else value = obj is Position ? (Position) obj : zero;
		}



		/// <summary>
		/// In these setters value is the incoming float and this.value is the stored vector, so
		/// each setter replaces one axis and keeps the other two.
		/// </summary>
		public float x { get => value.x; set => this.value = new Vector3(value, y, z); }
		public float y { get => value.y; set => this.value = new Vector3(x, value, z); }
		public float z { get => value.z; set => this.value = new Vector3(x, y, value); }
		public float magnitude => value.magnitude;




		private static Position FromVector(Vector3 value) => new Position() {value = value};


		public static Position operator *(Position a, float b) => a.value * b;
		public static Position operator /(Position a, float b) => a.value / b;

		public static Position operator +(Position a, Position b) => a.value + b.value;
		public static Position operator -(Position a, Position b) => a.value - b.value;

		public static Position operator +(Position a, Vector3  b) => a.value + b;
		public static Position operator -(Position a, Vector3  b) => a.value - b;
		/// <summary>
		/// The sum is taken in 2D and widened back with z = 0: (1,2,3) + (1,1) gives (2,3,0).
		/// </summary>
		public static Position operator +(Position a, Vector2  b) => (Vector2) a.value + b;
		public static Position operator -(Position a, Vector2  b) => (Vector2) a.value - b;
		public static Position operator +(Vector3    a, Position  b) => a + b.value;
		public static Position operator -(Vector3    a, Position  b) => a - b.value;
		public static Position operator +(Vector2    a, Position  b) => a + (Vector2) b.value;
		public static Position operator -(Vector2    a, Position  b) => a - (Vector2) b.value;

		public static Position operator +(Position a, Direction b) => a.value + b.value;
		public static Position operator -(Position a, Direction b) => a.value - b.value;
		public static Position operator +(Direction a, Position b) => a.value + b.value;
		public static Position operator -(Direction a, Position b) => a.value - b.value;


		public static implicit operator Vector2(Position  v) => v.value;
		public static implicit operator Vector3(Position  v) => v.value;

		public static implicit operator Position(Vector2      v) => FromVector(v);
		public static implicit operator Position(Vector3      v) => FromVector(v);
		/// <summary>
		/// Character goes through the object constructor, so it gets a transform position only if
		/// it is a Component; otherwise the result is zero.
		/// </summary>
		public static implicit operator Position(Character    v) => new Position(v);
		public static implicit operator Position(Component    v) => new Position(v);

		public override string ToString() => value.ToString();
	}




	public struct Direction {
		public Vector3 value;
		public Direction(float x, float y) {
			value = new Vector3(x, y);
		}
		public Direction(Vector3 value) {
			this.value = value;
		}
		/// <summary>
		/// Gives the unit vector pointing from from to to: (0,0,0) to (3,4,0) gives (0.6,0.8,0).
		/// Equal points give the zero vector.
		/// </summary>
		public Direction(Position from, Position to) {
			this.value = (to.value - from.value).normalized;
		}


		/// <summary>
		/// Scaling and adding do not renormalize, so a Direction made by these operators or the
		/// other constructors may have any length.
		/// </summary>
		public static Direction operator *(Direction a, float b) => a.value * b;
		public static Direction operator /(Direction a, float b) => a.value / b;

		public static Direction operator +(Direction a, Direction b) => a.value + b.value;
		public static Direction operator -(Direction a, Direction b) => a.value - b.value;

		public static Direction operator +(Direction a, Vector3  b) => a.value + b;
		public static Direction operator -(Direction a, Vector3  b) => a.value - b;
		public static Direction operator +(Direction a, Vector2  b) => (Vector2) a.value + b;
		public static Direction operator -(Direction a, Vector2  b) => (Vector2) a.value - b;
		public static Direction operator +(Vector3    a, Direction  b) => a + b.value;
		public static Direction operator -(Vector3    a, Direction  b) => a - b.value;
		public static Direction operator +(Vector2    a, Direction  b) => a + (Vector2) b.value;
		public static Direction operator -(Vector2    a, Direction  b) => a - (Vector2) b.value;


		public static implicit operator Vector2(Direction  v) => v.value;
		public static implicit operator Vector3(Direction  v) => v.value;

		public static implicit operator Direction(Vector2      v) => new Direction(v);
		public static implicit operator Direction(Vector3      v) => new Direction(v);

		public static implicit operator Position(Direction v) => v.value;

		public override string ToString() => value.ToString();
	}
}
