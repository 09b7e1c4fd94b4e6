// Moves focus to the element a closed notification hands it back to.
export function focus(id) {
    document.getElementById(id)?.focus();
}
