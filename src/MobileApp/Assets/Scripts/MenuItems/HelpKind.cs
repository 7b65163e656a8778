// help pages in the order they are browsed
public enum HelpKind {
	move_and_food,
	split_and_merge,
	acid_defense,
	feed_gates,
	exit_gates
}
