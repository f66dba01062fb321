public enum Direction
{
	Left,
	Right,
	Up,
	Down,
	North = Up,
	South = Down,
	West = Left
}
