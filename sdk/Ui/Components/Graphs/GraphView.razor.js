// Scrolls a graph view so the point (x, y) of its drawing sits in the middle, as far as it can.
export function reveal(view, x, y) {
    view.scrollTo({ left: x - view.clientWidth / 2, top: y - view.clientHeight / 2, behavior: 'smooth' });
}
