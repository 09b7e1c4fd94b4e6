// Selects the text written in a search field, so the next keystroke replaces it.
export function select(input) {
    input.select();
}
